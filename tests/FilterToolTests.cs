/*
 * Runs a filter pipeline tool over a recording and compares its output with the same two filters
 * applied directly to every data block in the same order. A second test puts eleven items with
 * distinct parameters into a pipeline, saves it to an HDF5 template and loads it into a new tool,
 * then compares names and values item by item. Each test instance creates its own temporary
 * directory in the constructor, and xUnit's call to Dispose after the test removes it with its
 * contents. Item parameters are written as raw byte images by Image and read back by Describe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.CMOS.Filter;
using Branelor.DataStream;
using Branelor.DspFilterNet;
using Branelor.Hdf5.FileIO;
using BranelorFilterLib;
using BranelorFilterLib.SpaceFilter;
using BranelorFilterLib.TimeFilter;
using RecordingStandIn;
using Reader = Branelor.CMOS.FileIO.Reader;
using Xunit;

namespace CMOSMEATools.Tests
{
    public class FilterToolTests : IDisposable
    {
        /// <summary>
        /// Keys handed to the pipeline's Insert to add an item of each of the two kinds the tests
        /// use.
        /// </summary>
        private const string BandPass = "51D922F1-4B28-4F49-B5FF-12D2B8A369AA";
        private const string Gauss = "24A41A1F-007F-4925-968A-285A65C75CCC";
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each test instance works in a
        /// directory of its own.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "FilterToolTests_" + Guid.NewGuid().ToString("N"));

        public FilterToolTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public async Task PipelineFiltersRecordingAsItsFilters()
        {
            string path = Path.Combine(dir, "rec.cmcr");
            Recording.Write(path, new RecordingOptions { Duration = 100000 });
            var reader = new Reader();
            Assert.True(await reader.OpenFile(path, true));
            await reader.LoadSelectedSensorDataAsync(0, 100000, CancellationToken.None);
            var data = reader.OutSensorData;

            // Default items: Butterworth band-pass of order 2 from 500 to 6000 Hz, then a Gaussian of sigma 0.5.
            var expected = data.Entities.ToDictionary(e => e.Key, e => new DataBlock<double>(e.Value));
            var filters = new IFilter[] { new GenericTimeFilter(FamilyType.Butterworth, FilterType.BandPass, new ParamsNet { Frequency = 3250, BandwidthHz = 5500, Order = 2 }), new Gaussian(0.5, BorderHandlingMethod.Unassigned) };
            // Outer loop over filters, inner loop over blocks, so every block gets the band-pass
            // before the Gaussian, the order in which the items are inserted below.
            foreach (var filter in filters)
            {
                foreach (var block in expected.Values)
                {
                    filter.Apply(block);
                }
            }

            var tool = new FilterTool("Filter") { On = true, InOutSensorData = data };
            // Item2 is the pipe model. Inserting at 0 and then at 1 puts the band-pass first, and
            // SetCompleteSettings makes the edited settings take effect.
            var complete = tool.GetCompleteSettings();
            complete.Item2.Insert(0, BandPass);
            complete.Item2.Insert(1, Gauss);
            tool.SetCompleteSettings(complete.Item1, complete.Item2, complete.Item3);
            // A snapshot taken before processing, so the later check can show that the tool
            // changed the data in place.
            var raw = data.Entities[1].Data.ToArray();
            // The view's state changes are invoked on this thread, which made the view, so it pumps them.
            var run = tool.ProcessAsync(CancellationToken.None, null);
            while (!run.IsCompleted)
            {
                Application.DoEvents();
            }
            // Rethrows any exception from the run directly rather than wrapped in an
            // AggregateException.
            run.GetAwaiter().GetResult();

            Assert.NotEqual(raw, data.Entities[1].Data);
            foreach (var block in expected)
            {
                Assert.Equal(block.Value.Data, data.Entities[block.Key].Data);
            }
        }

        [Fact]
        public void PipelineSavedAndLoadedKeepsItemsOrderAndParameters()
        {
            var tool = new FilterTool("Filter") { On = true };
            var complete = tool.GetCompleteSettings();
            Assert.Equal(8, complete.Item3.GetFilterMeta().Count);
            string[] families = { "Butterworth", "ChebyshevI", "Chebyshev2", "Elliptic", "Bessel", "Legendre" };
            // Eleven items, so names "10 ..." and "11 ..." sort before "2 ..." in the file.
            for (int i = 0; i < 11; i++)
            {
                // Even i gets a band-pass and odd i a Gaussian. For example, i = 4 gives
                // families[2] = "Chebyshev2", order 1 + 4 % 4 = 1, and 500 and 8000. i = 1 gives
                // "Mirror" and 0.2, while i = 3 gives "Unassigned" and 0.4.
                complete.Item2.Insert(i, i % 2 == 0 ? BandPass : Gauss);
                byte[] image = i % 2 == 0
                    ? Image(families[i / 2 % 6], 1 + i % 4, 100.0 * (i + 1), 6000.0 + 500 * i)
                    : Image(i % 4 == 1 ? "Mirror" : "Unassigned", 0.1 * (i + 1));
                // Loads the byte image into the parameters of the item just inserted at index i.
                complete.Item2.PipeData[i].ToObject(image, 1);
            }
            tool.SetCompleteSettings(complete.Item1, complete.Item2, complete.Item3);

            string path = Path.Combine(dir, "pipeline.h5");
            // Disposing the writer closes the file before Hdf5File.Open reads it.
            using (var writer = new Writer())
            {
                writer.Create(path);
                tool.SaveTemplateH5(writer);
            }
            var loaded = new FilterTool("Loaded");
            var file = Hdf5File.Open(path, false);
            try
            {
                // Single requires exactly one custom data group in the saved file. The finally
                // block closes the file even if loading fails.
                Assert.True(loaded.LoadH5(file.CustomData.Values.Single()).IsOK());
            }
            finally
            {
                file.Close();
            }

            Assert.True(loaded.On);
            Assert.Equal(Describe(tool.GetCompleteSettings().Item2), Describe(loaded.GetCompleteSettings().Item2));
        }

        /// <summary>
        /// Packs fields in call order. A string becomes the 64-bit address of an unmanaged ANSI
        /// copy, an int becomes 4 bytes, and anything else is unboxed as an 8-byte double. The
        /// caller must therefore pass ints for 4-byte fields, such as the order 1 + i % 4, and
        /// boxed doubles for everything else.
        /// </summary>
        private static byte[] Image(params object[] fields)
        {
            var mem = new MemoryStream();
            var writer = new BinaryWriter(mem);
            foreach (var field in fields)
            {
                if (field is string text) writer.Write(Marshal.StringToHGlobalAnsi(text).ToInt64());
                else if (field is int number) writer.Write(number);
                else writer.Write((double)field);
            }
            return mem.ToArray();
        }

        /// <summary>
        /// Decodes each item by walking its field types in order and reading a pointer, a double or
        /// an int32 to match each one. Strings are dereferenced back to text, and doubles are
        /// printed in "R" format, so two values that differ in any bit compare unequal.
        /// </summary>
        private static List<string> Describe(PipeModel pipe)
        {
            return pipe.PipeData.Select(item =>
            {
                var reader = new BinaryReader(new MemoryStream(item.ToArray()));
                return item.Meta.Name + ": " + string.Join(", ", item.GetH5DataType().Select(field =>
                    field.Item2 == enRawDataType.String ? Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64()))
                    : field.Item2 == enRawDataType.Double ? reader.ReadDouble().ToString("R")
                    : reader.ReadInt32().ToString()));
            }).ToList();
        }
    }
}
