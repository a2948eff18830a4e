using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Reader = Branelor.CMOS.FileIO.Reader;
using Branelor.CMOS.Tools;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using RecordingStandIn;
using Xunit;

namespace CMOSMEATools.Tests
{
    /// <summary>
    /// The analysis algorithms of Branelor.CMOS.Tools on a synthetic recording of the stand-in.
    /// </summary>
    public class CmosToolsTests : IClassFixture<CmosToolsTests.RecordingFixture>
    {
        /// <summary>
        /// Writes a 4 s recording and loads all of it (offsets corrected, nV).
        /// </summary>
        public class RecordingFixture : IDisposable
        {
            private readonly string path = Path.Combine(Path.GetTempPath(), "CmosToolsTests_" + Guid.NewGuid() + ".cmcr");
            private readonly Reader reader = new Reader();

            public RecordingTruth Truth { get; }

            public DataBufferSensor<double> Data => reader.OutSensorData;

            public RecordingFixture()
            {
                Truth = Recording.Write(path, new RecordingOptions { Duration = 4000000 });
                reader.Settings.CorrectSensorOffsets = true;
                // A constructor cannot await, so both asynchronous steps are waited on; the full
                // duration is loaded once for every test.
                reader.OpenFile(path, true).Wait();
                reader.LoadSelectedSensorDataAsync(0, Truth.Duration, CancellationToken.None).Wait();
            }

            public void Dispose()
            {
                reader.CloseFile();
                File.Delete(path);
            }
        }

        private readonly RecordingFixture recording;

        public CmosToolsTests(RecordingFixture recording)
        {
            this.recording = recording;
        }

        [Fact]
        public void DetectorFindsTheSimulatedSpikesAndThePeakFinderTheirSensors()
        {
            var detector = new SpikeDetector();
            detector.Settings.Threshold = 6;
            var spikes = detector.Process(recording.Data.Entities, CancellationToken.None, null);

            foreach (var cell in recording.Truth.Cells)
            {
                var found = spikes[cell.SensorID];
                // Equal counts plus a match within the dead time for every firing leave no room
                // for missed or extra detections.
                Assert.Equal(cell.FiringTimes.Count, found.Count);
                Assert.All(cell.FiringTimes, t => Assert.Contains(found, s => Math.Abs(s.TimeStamp - t) < detector.Settings.DeadTime));
                // Waveforms span 3000 µs, which at a tick of 50 is 60 samples.
                Assert.All(found, s => Assert.Equal(3000 / recording.Truth.Tick, s.Waveform.Length));
            }
            // Sensor IDs of every loaded entity on which no cell has an amplitude; they must
            // exist, or the next check would prove nothing.
            var noiseOnly = recording.Data.Entities.Values.SelectMany(b => b.Meta.SensorID.Cast<int>())
                .Where(id => recording.Truth.Cells.All(c => !c.Amplitudes.ContainsKey(id))).ToList();
            Assert.NotEmpty(noiseOnly);
            Assert.DoesNotContain(noiseOnly, spikes.ContainsKey);

            var finder = new PeakFinder { SettingsCMosMea = recording.Data.CMosMeaMeta };
            finder.Settings.MinimumSpikes = 5;
            // Given spike counts per sensor and a minimum of 5, the finder must return exactly the
            // cells' sensors in ascending order.
            Assert.Equal(recording.Truth.Cells.Select(c => c.SensorID).OrderBy(id => id), finder.Process(spikes.ToDictionary(e => e.Key, e => e.Value.Count)));
        }

        [Fact]
        public void StaOfACellPeaksAtItsSensorAndSegmentsAddUpToTheWhole()
        {
            var cell = recording.Truth.Cells[0];
            var timeStamps = UnitTimeStamps(cell);
            var creator = new StaCreator();
            var whole = new DataBufferSta();
            creator.Process(timeStamps, recording.Data, whole, CancellationToken.None);

            Assert.Equal(cell.SensorID, SensorOfDeepestTrough(whole.Get(1)));
            // Only firings with a full window count: at least 1000 µs after the start and 4000 µs
            // before the end.
            Assert.Equal(cell.FiringTimes.Count(t => t >= 1000 && t + 4000 <= recording.Truth.Duration), whole.GetN(1));

            // Cut where no window (1 ms before, 4 ms after) straddles it: two segments give the same STA.
            var roi = recording.Data.Entities.First(e => e.Value.Meta.Region.Containes(cell.Column, cell.Row));
            var firings = cell.FiringTimes;
            // A firing in the second half at least 6000 µs after the previous one: the previous
            // window ends by next - 2000, at least 1000 µs before the cut at next - 1000 where the
            // next window starts. With previous 2,100,000 and next 2,106,000 the earlier window
            // ends at 2,104,000 and the cut falls at 2,105,000, sample 42,100.
            long next = firings.Where((t, i) => i > 0 && t > recording.Truth.Duration / 2 && t - firings[i - 1] >= 6000).First();
            int cut = (int)((next - 1000) / recording.Truth.Tick);
            var segments = new DataBufferSta();
            // The whole count reaches the minimum, though neither segment alone does.
            creator.Settings.MinimumEventCount = whole.GetN(1);
            // Both calls add into the same buffer, the first slice ending at the cut and the
            // second running from there to the block's end.
            creator.Process(timeStamps, roi.Key, Slice(roi.Value, 0, cut), segments, CancellationToken.None);
            creator.Process(timeStamps, roi.Key, Slice(roi.Value, cut, roi.Value.Dims[0] - cut), segments, CancellationToken.None);

            Assert.Equal(whole.GetN(1), segments.GetN(1));
            var expected = whole.Get(1, roi.Key).Data;
            var actual = segments.Get(1, roi.Key).Data;
            // Sums taken in a different order can differ in the last bits, so values are compared
            // to 6 decimal places.
            Assert.All(Enumerable.Range(0, expected.Length), i => Assert.Equal(expected[i], actual[i], 6));
        }

        [Fact]
        public void FootprintAnalyzerPlacesTheSomaAtTheCellsSensor()
        {
            var cell = recording.Truth.Cells[1];
            var timeStamps = UnitTimeStamps(cell);
            var sta = new DataBufferSta();
            new StaCreator().Process(timeStamps, recording.Data, sta, CancellationToken.None);

            var analyzer = new FootprintAnalyzer { SettingsCMosMea = recording.Data.CMosMeaMeta };
            analyzer.CollectStdDevData(timeStamps, 1, recording.Data, CancellationToken.None);
            Assert.True(analyzer.StaStdDevs[1].Data[cell.SensorID] > 0);
            var spikes = analyzer.ExtractSpikes(sta, CancellationToken.None);
            // Assert.Subset with the cell's sensors first requires every sensor with an extracted
            // spike to be one where the cell has an amplitude.
            Assert.Subset(new HashSet<int>(cell.Amplitudes.Keys), new HashSet<int>(spikes[1].Keys));
            Assert.Contains(cell.SensorID, spikes[1].Keys);

            var layout = analyzer.ExtractNetworkLayout(spikes, sta.GetStaUnitInfo(), CancellationToken.None);
            Assert.Equal(Tuple.Create(cell.Column, cell.Row), layout[1].SomaCenter);
            Assert.Empty(layout[1].Axons);
        }

        [Fact]
        public void AxonFollowsRisingLatencyAndItsVelocityIsRecomputedForTheNetwork()
        {
            // Soma at column 5, row 10; the spike runs to the right, one sensor per 100 µs. The sensor below
            // the soma spikes with it, so it is no part of the axon.
            var chip = new SettingsCMOSMea(enChipType.MEA1K);
            var unitSpikes = new DataBufferSpike(new Identifier(), "Unit 1 Spikes");
            int below = chip.GetSensorInfo(5, 11).ID;
            unitSpikes.Add(below, new List<DataSpike> { new DataSpike(below, 0, new[] { 0, -500.0, 0 }) });
            for (int k = 0; k < 10; k++)
            {
                int id = chip.GetSensorInfo(5 + k, 10).ID;
                // Sensor k spikes at 100·k with a trough of -1000·(10 - k): -10000 at the soma,
                // -1000 at column 14 and time 900, so the deepest trough and the earliest time
                // both sit at column 5.
                unitSpikes.Add(id, new List<DataSpike> { new DataSpike(id, 100 * k, new[] { 0, -1000.0 * (10 - k), 0 }) });
            }
            var spikes = new Dictionary<int, DataBufferSpike> { { 1, unitSpikes } };
            var analyzer = new FootprintAnalyzer { SettingsCMosMea = chip };
            var layout = analyzer.ExtractNetworkLayout(spikes, new[] { new UnitInfo(1) }, CancellationToken.None);

            Assert.Equal(Tuple.Create(5, 10), layout[1].SomaCenter);
            var segment = layout[1].Axons[1].Segments[1];
            // The path runs over columns 5 to 14 on row 10 and leaves out the sensor below.
            Assert.Equal(Enumerable.Range(5, 10).Select(x => Tuple.Create((double)x, 10.0)), segment.Path);
            Assert.All(segment.SmoothedPath, p => Assert.Equal(10, p.Item2, 6));
            Assert.Equal(0.16, segment.ConductionVelocity, 6);

            var network = new DataBufferNetwork(new Identifier(), "Network");
            network.Set(layout);
            // The velocity is zeroed before the recompute, so the network must come up with 0.16
            // again from the spikes.
            segment.ConductionVelocity = 0;
            analyzer.ExtractNetworkConductionVelocities(spikes, network);
            Assert.Equal(0.16, network.Get(1).Axons[1].Segments[1].ConductionVelocity, 6);
        }

        [Fact]
        public void SettingsRecordsMatchTheirTypesAndReadBackEqual()
        {
            var footprint = new SettingsFootprintAnalyzer("Footprint") { MinAxonLength = 9, ApplyGaussianFilter = true };
            footprint.SpikeDetector.Polarity = enSpikePolarity.Both;
            footprint.SpikeDetector.DeadTime = 1500;
            var settings = new SettingsBase[]
            {
                footprint,
                new SettingsSpikeDetector("Detector") { NoiseMeasure = enNoiseMeasure.StdDev, Threshold = 4.5 },
                new SettingsPeakFinder("Peaks") { MinimumSpikes = 3, SpatialFilterSmoothing = 2.5m },
                new SettingsStaCreator("Sta") { PreSpikeInterval = 2000, MinimumEventCount = 0 },
            };
            foreach (var s in settings)
            {
                var record = s.ToArray();
                // Each Int32 member takes 4 bytes and every other type 8, so members Int32, Int32
                // and Double give a 16-byte record.
                Assert.Equal(s.GetH5DataType().Sum(m => m.Item2 == enRawDataType.Int32 ? 4 : 8), record.Length);
                // Each settings type is rebuilt through its constructor with one string argument,
                // then filled from the record written for that version.
                var back = (SettingsBase)Activator.CreateInstance(s.GetType(), "Read");
                back.ToObject(record, s.Version);
                Assert.Equal(s, back);
            }
        }

        private static DataBufferTimestamp UnitTimeStamps(SimulatedCell cell)
        {
            var timeStamps = new DataBufferTimestamp(new Identifier(), "TimeStamps");
            timeStamps.Add(new UnitInfo(1, cell.SensorID, "Unit 1"), cell.FiringTimes);
            return timeStamps;
        }

        /// <summary>
        /// Flattens every block's sites into (sensor ID, minimum over time) pairs and returns the
        /// sensor with the lowest minimum; site s maps to indices s / Dims[2] and s % Dims[2], so
        /// with Dims[2] = 4 site 9 is (2, 1).
        /// </summary>
        private static int SensorOfDeepestTrough(Dictionary<int, DataBlock<double>> stas)
        {
            return stas.Values
                .SelectMany(b => Enumerable.Range(0, b.Dims[1] * b.Dims[2])
                    .Select(site => Tuple.Create(b.Meta.SensorID[site / b.Dims[2], site % b.Dims[2]], b.Get(site / b.Dims[2], site % b.Dims[2]).Min())))
                .OrderBy(t => t.Item2).First().Item1;
        }

        private static DataBlock<double> Slice(DataBlock<double> block, int first, int count)
        {
            int frameSize = block.Dims[1] * block.Dims[2];
            var data = new double[count * frameSize];
            // The offset is computed in long, since first × frameSize can exceed the int range on
            // long recordings.
            Array.Copy(block.Data, (long)first * frameSize, data, 0, data.Length);
            // The copy keeps the block's metadata but shifts its time span: with From 0, Tick 50,
            // first 100 and count 20 the slice covers 5000 to 6000.
            var meta = new DataBlockMeta(block.Meta)
            {
                From = block.Meta.From + first * block.Meta.Tick,
                To = block.Meta.From + (first + count) * block.Meta.Tick,
            };
            return new DataBlock<double>(data, new[] { count, block.Dims[1], block.Dims[2] }, meta);
        }
    }
}
