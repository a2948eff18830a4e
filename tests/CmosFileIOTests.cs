using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.CMOS.FileIO;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using RecordingStandIn;
using Reader = Branelor.CMOS.FileIO.Reader;
using Xunit;

namespace CMOSMEATools.Tests
{
    public class CmosFileIOTests : IDisposable
    {
        /// <summary>
        /// The GUID makes the directory unique, so test instances never share files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "CmosFileIOTests_" + Guid.NewGuid().ToString("N"));

        public CmosFileIOTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public async Task RecordingOpensAndLoadsSegments()
        {
            string path = Path.Combine(dir, "rec.cmcr");
            var truth = Recording.Write(path, new RecordingOptions { Duration = 1000000 });
            var reader = new Reader();

            // Opened with false first, only metadata is checked; the output buffers read further
            // on come from the later open with true.
            Assert.True(await reader.OpenFile(path, false));
            Assert.Equal(truth.FileID, reader.FileMeta.FileID.InstanceID);
            Assert.Equal(1000000, reader.FileMeta.LabBook.RecordingDuration);
            Assert.Equal("SIM-0001", reader.FileMeta.LabBook.MeaSN);
            Assert.Single(reader.FileMeta.Acquisition.SensorData);
            Assert.Single(reader.FileMeta.Acquisition.EventData);
            Assert.Equal(path, reader.GetRawDataLinkLocation());
            reader.CloseFile();

            var states = new List<bool>();
            // The handler is added after the first close, so it records just the second open and
            // its close.
            reader.EvtFileState += e => states.Add(e.Open);
            await reader.OpenFile(path, true);
            var sensors = reader.OutSensorData;
            Assert.Equal(50, sensors.Tick);
            Assert.Equal(1000000, sensors.To);
            Assert.Equal(new[] { 1, 1, 32, 32 }, Bounds(sensors.CMosMeaMeta.SensorFrame));
            Assert.Equal(truth.Rois.Select(r => Bounds(r.Value)), sensors.Rois.OrderBy(r => r.Key).Select(r => Bounds(r.Value)));
            var digital = reader.OutEventData.Streams.Values.Single();
            Assert.Equal(truth.Events.Where(e => e.EventID == 1).Select(e => e.TimeStamp), digital.Entities[1].Data.Select(e => e.TimeStamp));
            Assert.Equal("Digital In 1", digital.Entities[1].Label);

            // The loaded segment holds the first spike of cell 1 on its sensor, in nV.
            var cell = truth.Cells[0];
            // A window of ±5000 µs at a tick of 50 gives 10000 / 50 = 200 samples, and index 100
            // is the firing time itself.
            long t = cell.FiringTimes[0];
            var roi = truth.Rois[1];
            // The setting takes effect at load time, so it is set before each load.
            reader.Settings.CorrectSensorOffsets = true;
            await reader.LoadSelectedSensorDataAsync(t - 5000, t + 5000, CancellationToken.None);
            Assert.Equal(t - 5000, sensors.BufferedFrom);
            // Entities are indexed relative to their ROI, hence column minus left and row minus
            // top.
            var corrected = sensors.Entities[1].Get(cell.Column - roi.Left, cell.Row - roi.Top);
            Assert.Equal(200, corrected.Length);
            Assert.InRange(corrected[100], cell.Amplitudes[cell.SensorID] - 50000, cell.Amplitudes[cell.SensorID] + 50000);

            // Without the correction the samples keep the sensor's offset.
            reader.Settings.CorrectSensorOffsets = false;
            await reader.LoadSelectedSensorDataAsync(t - 5000, t + 5000, CancellationToken.None);
            var uncorrected = sensors.Entities[1].Get(cell.Column - roi.Left, cell.Row - roi.Top);
            // Each sample differs by exactly the sensor's offset in ADC steps times the conversion
            // factor.
            double offset = truth.SensorOffsets[cell.SensorID] * truth.ConversionFactor;
            Assert.All(uncorrected.Zip(corrected, (u, c) => u - c), d => Assert.Equal(offset, d));

            // Raw reads give ADC steps with their factors; sensors outside every ROI read 0.
            var raw = await reader.ReadSensorDataAsync<double>(new Frame(roi.Right, roi.Bottom, roi.Right + 1, roi.Bottom), t - 5000, t + 5000);
            Assert.Equal(new long[,] { { truth.ConversionFactor }, { 0 } }, raw.Meta.ConversionFactor);
            // The uncorrected load is still in the buffer, so raw steps times the factor must
            // equal it at the ROI-relative corner (Width - 1, Height - 1).
            Assert.Equal(sensors.Entities[1].Get(roi.Width - 1, roi.Height - 1), raw.Get(0, 0).Select(v => v * truth.ConversionFactor));
            Assert.All(raw.Get(1, 0), v => Assert.Equal(0, v));

            reader.CloseFile();
            Assert.False(reader.IsFileOpen);
            Assert.Equal(new[] { true, false }, states);
        }

        [Fact]
        public async Task ResultFileLinksBackToItsRawFile()
        {
            string raw = Path.Combine(dir, "rec.cmcr");
            string result = Path.Combine(dir, "res.cmtr");
            var truth = Recording.Write(raw, new RecordingOptions { Duration = 200000 });
            using (var writer = new Writer())
            {
                writer.Create(result);
                writer.AddLinkToExternalAcquisition(raw);
            }

            var reader = new Reader();
            await reader.OpenFile(result, true);
            Assert.Equal(raw, reader.GetRawDataLinkLocation());
            Assert.NotEqual(truth.FileID, reader.FileMeta.FileID.InstanceID);
            await reader.LoadSelectedSensorDataAsync(0, 10000, CancellationToken.None);
            // 10000 µs at a tick of 50 is 200 samples, read through the link.
            Assert.Equal(200, reader.OutSensorData.Entities[3].Dims[0]);
            reader.CloseFile();

            // A missing raw file leaves the link but no recording.
            File.Delete(raw);
            await reader.OpenFile(result, false);
            Assert.Equal(raw, reader.GetRawDataLinkLocation());
            Assert.Empty(reader.FileMeta.Acquisition.SensorData);
            reader.CloseFile();
        }

        [Fact]
        public async Task FileThatIsNoRecordingIsRefused()
        {
            string text = Path.Combine(dir, "notes.cmcr");
            File.WriteAllText(text, "not a recording");
            string bare = Path.Combine(dir, "bare.cmcr");
            Hdf5File.Create(bare).Close();

            var reader = new Reader();
            await Assert.ThrowsAsync<InvalidDataException>(() => reader.OpenFile(text, true));
            // An empty HDF5 file is refused as well as plain text, and neither failed open leaves
            // the reader open.
            await Assert.ThrowsAsync<InvalidDataException>(() => reader.OpenFile(bare, true));
            Assert.False(reader.IsFileOpen);
        }

        /// <summary>
        /// Flattens a frame to left, top, right, bottom so assertions compare plain values.
        /// </summary>
        private static int[] Bounds(Frame frame)
        {
            return new[] { frame.Left, frame.Top, frame.Right, frame.Bottom };
        }
    }
}
