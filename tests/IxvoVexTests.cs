/*
 * Checks the movie recorder and the map drawing by reading back what they produce. The AVI test
 * writes three identical frames, with compression off and on, and then parses the file with
 * Chunks: first the top level, then the hdrl list for the main header, then the movi list for the
 * frames. The map test lays out a 4 x 3 grid with a single peak and catches the frame bitmap from
 * EvtNewMap. It then scans every pixel for the highest palette index, and the legend test checks
 * the zero-span case where Min equals Max.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using IxvoVex;
using Xunit;

namespace CMOSMEATools.Tests
{
    public class IxvoVexTests
    {
        /// <summary>
        /// The chunks of a RIFF list body as (four-character code, offset of the data, size), where
        /// a LIST's code is its list type.
        /// </summary>
        private static List<Tuple<string, int, int>> Chunks(byte[] file, int from, int to)
        {
            var chunks = new List<Tuple<string, int, int>>();
            // A chunk header is 8 bytes (code and little-endian size), so the loop stops when a
            // full header no longer fits before the end.
            while (from + 8 <= to)
            {
                string id = Encoding.ASCII.GetString(file, from, 4);
                int size = BitConverter.ToInt32(file, from + 4);
                // A LIST's data begins with its 4-byte list type, so the entry starts 12 bytes in
                // and its size is 4 less than the declared one.
                if (id == "LIST")
                    chunks.Add(Tuple.Create(Encoding.ASCII.GetString(file, from + 8, 4), from + 12, size - 4));
                else
                    chunks.Add(Tuple.Create(id, from + 8, size));
                // RIFF pads odd-sized chunk data to an even length, so a chunk of size 7 moves the
                // position on by 8 + 7 + 1 = 16.
                from += 8 + size + size % 2;
            }
            return chunks;
        }

        [Fact]
        public void MovieRecorderWritesAviWithOneChunkPerFrame()
        {
            foreach (enMovieCompression compression in new[] { enMovieCompression.Off, enMovieCompression.On })
            {
                // A fresh name for each pass, so the two compression modes never share a file.
                string file = Path.Combine(Path.GetTempPath(), "ixvovex_" + Guid.NewGuid() + ".avi");
                // The frame size matches the 40 x 30 bitmaps added below.
                var recorder = new MovieRecorder { Compression = compression, FrameRate = 10, FrameWidth = 40, FrameHeight = 30 };
                recorder.Open(file);
                for (int i = 0; i < 3; i++)
                {
                    using (var bm = new Bitmap(40, 30))
                    using (Graphics g = Graphics.FromImage(bm))
                    {
                        g.Clear(Color.Red);
                        g.FillRectangle(Brushes.Blue, 0, 15, 40, 15);   // bottom half blue
                        recorder.AddFrame(bm);
                    }
                }
                // The file is read only after Close, once the header counts and the idx1 index are
                // complete.
                recorder.Close();
                byte[] avi = File.ReadAllBytes(file);
                // The file is removed before the asserts, so a failing assert leaves nothing
                // behind in the temp folder.
                File.Delete(file);

                Assert.Equal("RIFF", Encoding.ASCII.GetString(avi, 0, 4));
                Assert.Equal("AVI ", Encoding.ASCII.GetString(avi, 8, 4));
                // The top level starts after the 12 bytes of "RIFF", the file size and the "AVI "
                // form type.
                var top = Chunks(avi, 12, avi.Length);
                var hdrl = top.Single(c => c.Item1 == "hdrl");
                var avih = Chunks(avi, hdrl.Item2, hdrl.Item2 + hdrl.Item3).Single(c => c.Item1 == "avih");
                // The main header's first field is microseconds per frame: 1,000,000 / 10 fps =
                // 100000.
                Assert.Equal(100000, BitConverter.ToInt32(avi, avih.Item2));        // µs per frame at 10 fps
                // The offsets are the standard AVI main header fields: total frames at 16, width
                // at 32 and height at 36.
                Assert.Equal(3, BitConverter.ToInt32(avi, avih.Item2 + 16));        // total frames
                Assert.Equal(40, BitConverter.ToInt32(avi, avih.Item2 + 32));
                Assert.Equal(30, BitConverter.ToInt32(avi, avih.Item2 + 36));

                var movi = top.Single(c => c.Item1 == "movi");
                var frames = Chunks(avi, movi.Item2, movi.Item2 + movi.Item3);
                // idx1 holds one 16-byte entry per frame, so three frames give 48 bytes.
                Assert.Equal(16 * 3, top.Single(c => c.Item1 == "idx1").Item3);
                Assert.Equal(3, frames.Count);
                if (compression == enMovieCompression.Off)
                {
                    // "00db" marks an uncompressed frame of stream 0.
                    Assert.All(frames, f => Assert.Equal("00db", f.Item1));
                    // 40 pixels x 3 bytes x 30 rows = 3600; a 120-byte row is already a multiple
                    // of 4, so it needs no padding.
                    Assert.All(frames, f => Assert.Equal(40 * 3 * 30, f.Item3));
                    // Bottom-up BGR rows: the first pixel stored is the bottom-left one, blue.
                    Assert.Equal(new byte[] { 255, 0, 0 }, avi.Skip(frames[0].Item2).Take(3).ToArray());
                }
                else
                {
                    foreach (var f in frames)
                    {
                        Assert.Equal("00dc", f.Item1);
                        // Each compressed chunk must decode on its own as an image of the frame
                        // size.
                        using (var jpeg = new Bitmap(new MemoryStream(avi, f.Item2, f.Item3)))
                            Assert.Equal(new Size(40, 30), jpeg.Size);
                    }
                }
            }
        }

        [Fact]
        public void MapCreatorPutsTheLargestValuesColourAtItsSensor()
        {
            // 4 x 3 sensors, all 0 except sensor 6 (column 2, row 1) at 100.
            var property = new MapCreatorProperty(enMapParameter.Count);
            // Electrodes and time stamp are hidden, so only value colours remain for the pixel
            // scan.
            property.ShowElectrodes = false;
            property.ShowTimeStamp = enShowTimeStamp.Hide;
            property.ColorMap = enMapColor.Jet;
            // 40 pixels per sensor cell, so the 4 x 3 grid spans 160 x 120 and each cell centre is
            // 20 pixels in.
            property.ScaleFactor = 40;
            var mapCreator = new MapCreator(property);
            var channels = new List<MapCreator.Channel>();
            // Row-major ids: id 6 gives column 6 % 4 = 2 and row 6 / 4 = 1.
            for (int id = 0; id < 12; id++)
                channels.Add(new MapCreator.Channel { ID = id, GridColumn = id % 4, GridRow = id / 4 });
            mapCreator.SetChannelLayout(4, 3, channels, false);

            Bitmap map = null;
            // The map must be raised before Create returns, since it is checked right after.
            mapCreator.EvtNewMap += (s, e) => map = e.Map;
            Dictionary<int, long> values = channels.ToDictionary(c => c.ID, c => c.ID == 6 ? 100L : 0L);
            mapCreator.Create(0, values.Keys.ToList(), values, new Dictionary<int, long>());

            Assert.NotNull(map);
            Assert.Equal(0, property.Min);     // adaptive bounds follow the frame
            Assert.Equal(100, property.Max);
            List<Color> palette = ColorMaps.ColorPalette(enMapColor.Jet, false);
            int best = -1;
            var bestPixels = new List<Point>();
            for (int y = 0; y < map.Height; y++)
            {
                for (int x = 0; x < map.Width; x++)
                {
                    // GetPixel's colour is made opaque before lookup so it can equal a palette
                    // entry; pixels with no matching entry get -1.
                    int index = palette.IndexOf(Color.FromArgb(255, map.GetPixel(x, y)));
                    // A higher index starts a new set of best pixels; equal ones are added to it.
                    if (index > best)
                    {
                        best = index;
                        bestPixels.Clear();
                    }
                    if (index == best)
                        bestPixels.Add(new Point(x, y));
                }
            }
            // The sensor's centre is half a cell in from the border: (20 + 2 * 40, 20 + 1 * 40).
            Assert.True(best >= palette.Count - 8, "top colour index " + best);
            // Every pixel of the top colour must lie within half a cell of sensor 6's centre at
            // (100, 60).
            Assert.All(bestPixels, p => Assert.True(Math.Abs(p.X - 100) <= 20 && Math.Abs(p.Y - 60) <= 20, p.ToString()));
            // (20, 20) is the centre of sensor 0's cell.
            Assert.Equal(palette[0], map.GetPixel(20, 20));   // sensor 0 holds the smallest value
        }

        [Fact]
        public void ColorMapLegendOfACustomMapIsCreatedForConstantData()
        {
            // Constant data: Min equals Max, with a custom map of three ranges.
            var property = new MapCreatorProperty(enMapParameter.Count);
            // Three grid rows at 40 pixels each set the map height that the legend must match.
            property.ElectrodeGridRows = 3;
            property.ScaleFactor = 40;
            var custom = new CustomColorMap();
            custom.AddColorDefinition(new CustomColorConstant(Color.Blue, 1));
            custom.AddColorDefinition(new CustomColorConstant(Color.Green, 2));
            custom.AddColorDefinition(new CustomColorConstant(Color.Red, 1));
            property.CustomMapColors = custom;
            property.ColorMap = enMapColor.Custom;
            // Min and Max are equal, so the value span is zero.
            property.Min = property.Max = 5;

            using (Bitmap legend = ColorMapLegend.Create(property))
                Assert.Equal(property.MapHeight, legend.Height);
        }
    }
}
