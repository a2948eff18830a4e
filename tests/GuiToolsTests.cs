/*
 * Tests three GUI helpers: a map creator that colours one pixel per sensor, a sensor array view
 * whose mouse handlers add, move and remove region cursors, and a video creator that writes maps
 * to AVI and MP4 files. The map test installs a counting synchronization context only while the
 * creator is constructed. It then starts the work on another thread and expects exactly one Send
 * to reach that context. Mouse input is simulated by calling Control's protected handlers through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.CMOS.GuiTools;
using Branelor.DataStream;
using Xunit;

namespace CMOSMEATools.Tests
{
    public class GuiToolsTests
    {
        /// <summary>
        /// The context of a view's UI thread: runs what is sent to it at once and counts it.
        /// </summary>
        private class ViewContext : SynchronizationContext
        {
            /// <summary>
            /// Only Send is overridden and counted, so the assertion of one Send shows that the map
            /// was handed over synchronously.
            /// </summary>
            public int Sends;

            public override void Send(SendOrPostCallback d, object state)
            {
                Sends++;
                // Runs the callback inline on the calling thread. The work is therefore complete
                // when Send returns, and the Task's Wait covers it.
                d(state);
            }
        }

        [Fact]
        public void MapCreatorPutsTheLargestValuesColourAtItsSensor()
        {
            // A 4 x 3 chip, all 0 except sensor (3, 2) at 100; data column by column.
            var chip = new Frame(1, 1, 4, 3);
            // The current context is saved and restored around construction, so only the creator
            // captures the counting context while the test thread keeps its own.
            SynchronizationContext testContext = SynchronizationContext.Current;
            var view = new ViewContext();
            SynchronizationContext.SetSynchronizationContext(view);
            var creator = new MapCreator("Test") { ChipRegion = chip };
            SynchronizationContext.SetSynchronizationContext(testContext);
            // A single region with ID 1 that spans the whole chip, matching key 1 of the packet
            // below.
            creator.SensorRois = new Dictionary<int, InfoFrame> { { 1, new InfoFrame { ID = 1, Frame = chip } } };
            creator.Settings.ColorMap = enColorMap.BlueWhiteRed;
            creator.Settings.AutoMinMax = true;
            var data = new int[12];
            // Data runs column by column with 3 rows, so 1-based sensor (x, y) sits at (x - 1) * 3
            // + (y - 1). Sensor (3, 2) is index 2 * 3 + 1 = 7.
            data[(3 - 1) * 3 + (2 - 1)] = 100;
            MapCreator.DataEventArgs map = null;
            creator.EvtData += e => map = e;
            var chunks = new Dictionary<int, DataChunk<int>> { { 0, new DataChunk<int>(0, 0, false, data) } };
            // Asked for on a worker thread, the map is made through the context of the creator's (view's) thread.
            Task.Factory.StartNew(() => creator.Work(new Dictionary<int, RawDataPacket<int>> { { 1, new RawDataPacket<int>(0, 0, chunks) } }), TaskCreationOptions.LongRunning).Wait();

            Assert.Equal(1, view.Sends);
            Assert.True(map.UpdateColors);
            Assert.Equal(0, map.MapMin);
            Assert.Equal(100, map.MapMax);
            Assert.Equal(new Size(4, 3), map.Map.Size);        // one pixel per sensor
            // With the automatic range 0 to 100, the value 100 takes the last colour and every 0
            // takes the first. Sensor (3, 2) is pixel (2, 1) in 0-based bitmap coordinates.
            int top = map.Colors.Last().ToArgb();
            for (int y = 0; y < 3; y++)
                for (int x = 0; x < 4; x++)
                    Assert.Equal(x == 2 && y == 1 ? top : map.Colors[0].ToArgb(), map.Map.GetPixel(x, y).ToArgb());
        }

        /// <summary>
        /// Calls the named protected handler with a single press at p and no wheel delta.
        /// </summary>
        private static void Mouse(Control control, string handler, MouseButtons button, Point p)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new MouseEventArgs(button, 1, p.X, p.Y, 0) });
        }

        [Fact]
        public void SensorArrayViewMouseAddsMovesAndRemovesRoiCursors()
        {
            using (var view = new SensorArrayView { Size = new Size(300, 300) })
            {
                view.SensorSelection = MeaField.enSensorSelection.Electrodes;
                view.SiteSelection = MeaField.enSiteSelection.AllSites;
                view.SetMap(new Bitmap(8, 8), false);   // one pixel per sensor: an 8 x 8 chip
                MeaField field = view.Controls.OfType<MeaField>().Single();
                var events = new List<string>();
                view.EvtRoiCursorAdd += e => events.Add("add " + e.ID + " " + e.SensorRegion);
                view.EvtRoiCursorPos += e => events.Add("pos " + e.ID + " " + e.PreviousSensorRegion + " -> " + e.NewSensorRegion);
                view.EvtRoiCursorRemove += e => events.Add("remove " + e.ID + " " + e.SensorRegion);
                // Aims at the centre of the rectangle the field draws for a 1 x 1 region, so the
                // pointer lands inside that sensor whatever the field's scaling.
                Func<int, int, Point> at = (x, y) =>
                {
                    Rectangle r = field.RoiRectangle(new Roi(x, y, 1, 1));
                    return new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
                };

                Mouse(field, "OnMouseDown", MouseButtons.Left, at(3, 4));   // click: add
                Mouse(field, "OnMouseUp", MouseButtons.Left, at(3, 4));
                Mouse(field, "OnMouseDown", MouseButtons.Left, at(3, 4));   // drag: move
                Mouse(field, "OnMouseMove", MouseButtons.Left, at(5, 6));
                Mouse(field, "OnMouseUp", MouseButtons.Left, at(5, 6));
                // After the drag, the region with ID 1 now covers sensor (5, 6).
                Assert.Equal(new Roi(5, 6, 1, 1), view.RoisDict[1]);
                Mouse(field, "OnMouseDown", MouseButtons.Right, at(5, 6));  // right click: remove

                Assert.Equal(new[] { "add 1 (3, 4) 1 x 1", "pos 1 (3, 4) 1 x 1 -> (5, 6) 1 x 1", "remove 1 (5, 6) 1 x 1" }, events);
                Assert.Empty(view.Rois);
            }
        }

        [Fact]
        public void VideoCreatorRecordsTheMapsAtTheVideoFrameRateAndSize()
        {
            // Runs the whole sequence once per container and removes each file after checking it.
            foreach (string extension in new[] { ".avi", ".mp4" })
            {
                string file = Path.Combine(Path.GetTempPath(), "guitools_" + Guid.NewGuid() + extension);
                var video = new VideoCreator();
                video.Settings.FrameSize = new Size(320, 240);
                video.Settings.InputFrameRate = 20;     // 4 maps = 0.2 s = 2 frames at 10 fps
                video.Settings.OutputFrameRate = 10;
                video.Prepare(file);
                video.Start();
                video.SetLegend("0 µV", "10 µV", new List<Color> { Color.Blue, Color.Red });
                for (int i = 0; i < 4; i++)
                {
                    // Each map is disposed right after Add returns.
                    using (var map = new Bitmap(8, 8))
                        video.Add(map, i * 50);
                }
                Assert.Equal(VideoCreator.enState.Running, video.State);
                video.Stop();
                // After Stop, the state is Idle again and the file is read back.
                Assert.Equal(VideoCreator.enState.Idle, video.State);
                byte[] bytes = File.ReadAllBytes(file);
                File.Delete(file);
                if (extension == ".avi")
                {
                    // ASCII decoding maps each byte to one character, so a string index equals a
                    // byte offset. Skipping the 4-byte "avih" id and its 4-byte size reaches the
                    // AVI main header. In that header the total frame count is at offset 16, the
                    // width at 32 and the height at 36.
                    int avih = Encoding.ASCII.GetString(bytes).IndexOf("avih", StringComparison.Ordinal) + 8;
                    Assert.Equal(2, BitConverter.ToInt32(bytes, avih + 16));     // total frames
                    Assert.Equal(320, BitConverter.ToInt32(bytes, avih + 32));
                    Assert.Equal(240, BitConverter.ToInt32(bytes, avih + 36));
                }
                else
                {
                    // An MP4 file opens with a box made of a 4-byte size and then the type "ftyp"
                    // in bytes 4 to 7.
                    Assert.Equal("ftyp", Encoding.ASCII.GetString(bytes, 4, 4));  // encoded by ffmpeg
                }
            }
        }
    }
}
