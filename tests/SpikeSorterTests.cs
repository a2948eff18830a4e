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
using Branelor.CMOS.Base;
using Branelor.CMOS.SpikeSorter;
using Branelor.CMOS.SpikeSorter.BitmapLayerStack;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SpikeSorter.MatlabPorts;
using Branelor.CMOS.SpikeSorter.ResultsView;
using Branelor.CMOS.SpikeSorter.RoiView;
using Branelor.CMOS.SpikeSorter.Settings;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using RecordingStandIn;
using Peak = Branelor.MathTools.Clustering.Peak;
using Reader = Branelor.CMOS.FileIO.Reader;
using Xunit;

namespace CMOSMEATools.Tests
{
    /// <summary>
    /// A 2 s recording of the stand-in, cells 1 to 3 sharing sensors, processed in 0.5 s segments, its ROIs
    /// merged and sorted through the spike sorter as the main program drives it; the results saved as a
    /// tools export.
    /// </summary>
    public class SortedRecording : IDisposable
    {
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "SpikeSorterTests_" + Guid.NewGuid().ToString("N"));
        public Reader Reader { get; } = new Reader();
        public RecordingTruth Truth { get; }
        public SpikeSorterTool Tool { get; }
        public string Results { get; }
        private readonly List<SpikeSorterTool> tools = new List<SpikeSorterTool>();

        public SortedRecording()
        {
            Directory.CreateDirectory(Dir);
            string path = Path.Combine(Dir, "rec.cmcr");
            Truth = Recording.Write(path, new RecordingOptions { Duration = 2000000, CellsShareSensors = true });
            Task.Run(() => Reader.OpenFile(path, true)).Wait();
            Tool = NewTool();
            Tool.SetInterval(new AnalysisInfo.Interval { ID = 1, From = 0, To = Truth.Duration });
            Results = Path.Combine(Dir, "res.cmtr");
            Task.Run(async () =>
            {
                for (long t = 0; t < Truth.Duration; t += 500000)
                {
                    await Reader.LoadSelectedSensorDataAsync(t, t + 500000, CancellationToken.None);
                    await Tool.ProcessAsync(CancellationToken.None, null);
                }
                await Tool.MergeRois();
                await Tool.RequestDataSourceUpdate();
                await Tool.RunSpikeSorting(CancellationToken.None, null);
                using (var writer = new Writer())
                {
                    writer.Create(Results);
                    await Tool.SaveH5Async(writer);
                }
            }).Wait();
        }

        /// <summary>
        /// A tool on the recording as the program sets it up, with a fixed ICA start and one local sorting
        /// thread: the views are not shown, so nothing moves their updates onto one UI thread, and Windows
        /// Forms under Mono must not be used from two threads at once.
        /// </summary>
        public SpikeSorterTool NewTool()
        {
            var tool = new SpikeSorterTool("Spike Sorter");
            tools.Add(tool);
            tool.InSensorData = Reader.OutSensorData;
            tool.DataSource = new ReaderWrapper(Reader, null, null);
            tool.On = true;
            tool.Settings.SorterGeneral.IcaFixedInitialization = true;
            tool.Settings.SorterComputing.MaxNumberSortingThreads = 1;
            return tool;
        }

        /// <summary>
        /// A new tool with the saved results loaded.
        /// </summary>
        public SpikeSorterTool LoadResults()
        {
            var tool = NewTool();
            var file = Hdf5File.Open(Results, false);
            try
            {
                Assert.True(tool.LoadH5(file.CustomData.Values.Single()).IsOK());
            }
            finally
            {
                file.Close();
            }
            return tool;
        }

        public void Dispose()
        {
            tools.ForEach(t => t.Dispose());
            Reader.CloseFile();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// The spike sorter's own jobs (005): ROI detection, sorting, redundancy removal, consistency update,
    /// exports and imports, settings dialog.
    /// </summary>
    public class SpikeSorterTests : IClassFixture<SortedRecording>
    {
        /// <summary>
        /// A unit's spike times (peaks of its ICA source) are off the cell's troughs by up to the time
        /// embedding's 5 samples.
        /// </summary>
        private const long tolerance = 250;

        private readonly SortedRecording sorted;

        public SpikeSorterTests(SortedRecording sorted)
        {
            this.sorted = sorted;
        }

        private static int Matched(IEnumerable<long> times, List<long> reference)
        {
            return times.Count(t => reference.Any(r => Math.Abs(r - t) <= tolerance));
        }

        /// <summary>
        /// Each of the cells sharing sensors has a unit at its sensor whose spikes are the cell's.
        /// </summary>
        private static void AssertCellsFound(List<NeuronUnit> units, RecordingTruth truth)
        {
            foreach (var cell in truth.Cells.Take(3))
            {
                Assert.Contains(units, u => u.Column == cell.Column && u.Row == cell.Row
                    && Matched(cell.FiringTimes, u.Time) >= 0.9 * cell.FiringTimes.Count
                    && Matched(u.Time, cell.FiringTimes) >= 0.8 * u.Time.Count);
            }
        }

        private static NeuronUnit UnitOf(SpikeSorterTool tool, SimulatedCell cell)
        {
            return tool.OutSortedUnits.Get().First(u => u.Column == cell.Column && u.Row == cell.Row && Matched(cell.FiringTimes, u.Time) > 0);
        }

        [Fact]
        public void SortingFindsTheCellsSharingSensorsWithTheirSpikeTimes()
        {
            var truth = sorted.Truth;
            var rois = sorted.Tool.OutRoiData.Get();
            Assert.All(truth.Cells, c => Assert.Contains(rois, r => r.GetSensors1Based().Contains(new Point2(c.Column, c.Row))));
            Assert.Equal(new long[] { 0, truth.Duration }, new[] { sorted.Tool.OutRoiData.From, sorted.Tool.OutRoiData.To });
            AssertCellsFound(sorted.Tool.OutSortedUnits.Get(), truth);
            var timestamps = sorted.Tool.OutTimeStampData.Get();
            Assert.Equal(sorted.Tool.OutSortedUnits.Get().Select(u => u.Time), Enumerable.Range(1, timestamps.Count).Select(i => timestamps[i].TimeStamps));
        }

        [Fact]
        public async Task BatchedSortingWithTheFileCacheFindsTheSameCells()
        {
            var tool = sorted.NewTool();
            tool.Settings.SorterComputing.MaxPCABatchDuration = 1000000;
            tool.Settings.SorterComputing.MinDurationForFileCache = 1000000;
            tool.Settings.SorterComputing.MaxBytesInMemoryCache = 1;
            tool.OutRoiData.Set(sorted.Tool.OutRoiData.Get());
            await Task.Run(() => tool.RunSpikeSorting(CancellationToken.None, null));

            var units = tool.OutSortedUnits.Get();
            AssertCellsFound(units, sorted.Truth);
            // With no room in memory every source signal comes back from the cache file.
            Assert.All(units, u => Assert.Equal(sorted.Truth.Duration / u.SourceSignal.Tick, u.SourceSignal.GetAsync().Result.Length));
        }

        [Fact]
        public async Task UnitsExportedToHdf5AndImportedBackAreTheSameAndATemplateHoldsSettingsOnly()
        {
            var loaded = sorted.LoadResults();
            var units = sorted.Tool.OutSortedUnits.Get();
            var read = loaded.OutSortedUnits.Get();
            Assert.Equal(units.Count, read.Count);
            for (int i = 0; i < units.Count; i++)
            {
                Assert.Equal(units[i].Time, read[i].Time);
                Assert.Equal(new[] { units[i].SensorID, units[i].Column, units[i].Row, units[i].RoiIndex }, new[] { read[i].SensorID, read[i].Column, read[i].Row, read[i].RoiIndex });
                Assert.Equal(units[i].Roi, read[i].Roi);
                Assert.Equal(units[i].SNR, read[i].SNR);
                Assert.Equal(await units[i].SourceSignal.GetAsync(), await read[i].SourceSignal.GetAsync());
                Assert.Equal(await units[i].STA.GetAsync(), await read[i].STA.GetAsync());
                Assert.Equal(units[i].Unmixing, read[i].Unmixing);
            }
            Assert.Equal(sorted.Tool.OutRoiData.Get(), loaded.OutRoiData.Get());
            Assert.Equal(sorted.Tool.Settings, loaded.Settings);

            string template = Path.Combine(sorted.Dir, "template.cmtr");
            loaded.Settings.PostProcessing.RedundancyRemovalMaxDistance = 7;
            using (var writer = new Writer())
            {
                writer.Create(template);
                loaded.SaveTemplateH5(writer);
            }
            var fromTemplate = sorted.NewTool();
            var file = Hdf5File.Open(template, false);
            try
            {
                Assert.Empty(file.CustomData.Values.Single().Groups);
                fromTemplate.LoadTemplateH5(file.CustomData.Values.Single());
            }
            finally
            {
                file.Close();
            }
            Assert.Equal(loaded.Settings, fromTemplate.Settings);
        }

        [Fact]
        public async Task DefaultExportAsksForCsvWithARowPerUnitOrPerSpikeAsItsLayoutSays()
        {
            var units = sorted.Tool.OutSortedUnits.Get();
            // The results view's export button with the default settings asks the program for a CSV
            // export, which the program writes through SaveCsv.
            var formats = new List<SettingsToolBase.enExportFormat>();
            sorted.Tool.EvtExport += e => formats.Add(e.Format);
            typeof(SorterResultsView).GetMethod("SendCommand", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(sorted.Tool.View.ResultsView, new object[] { SorterResultsView.enCommand.Export });
            Assert.Equal(SettingsToolBase.enExportFormat.CSVExport, Assert.Single(formats));

            var lines = new Dictionary<SettingsSpikeSorter.enExportData, string[]>();
            foreach (var layout in new[] { SettingsSpikeSorter.enExportData.Aggregate, SettingsSpikeSorter.enExportData.Cutouts, SettingsSpikeSorter.enExportData.Timestamps })
            {
                sorted.Tool.Settings.SpikeSorter.ExportData = layout;
                var stream = new MemoryStream();
                using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
                {
                    await sorted.Tool.SaveCsv(writer);
                }
                lines[layout] = Encoding.UTF8.GetString(stream.ToArray()).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
            sorted.Tool.Settings.SpikeSorter.ExportData = SettingsSpikeSorter.enExportData.Aggregate;

            // Aggregate (the default): a row per unit, unit IDs from 1, then sensor, row and column.
            var aggregate = lines[SettingsSpikeSorter.enExportData.Aggregate];
            Assert.StartsWith("UnitID,SensorID,Row,Column,", aggregate[0]);
            Assert.Equal(units.Select((u, i) => $"{i + 1},{u.SensorID},{u.Row},{u.Column}"), aggregate.Skip(1).Select(l => string.Join(",", l.Split(',').Take(4))));
            // Cutouts: a row per spike (unit index, time, one value per cutout sample).
            var cutouts = lines[SettingsSpikeSorter.enExportData.Cutouts];
            Assert.Equal(units.SelectMany((u, i) => u.Time.Select(t => i + "," + t)), cutouts.Skip(1).Select(l => string.Join(",", l.Split(',').Take(2))));
            Assert.All(cutouts, l => Assert.Equal(2 + units[0].Peaks.NumSamples, l.Split(',').Length));
            // Timestamps: a column per unit holding its spike times, as many rows as the largest unit has spikes.
            var timestamps = lines[SettingsSpikeSorter.enExportData.Timestamps];
            Assert.Equal(units.Count, timestamps[0].Split(',').Length);
            Assert.Equal(units.Max(u => u.Time.Count), timestamps.Length - 1);
            Assert.Equal(units.Select(u => u.Time.Select(t => t.ToString())), units.Select((u, i) => timestamps.Skip(1).Select(l => l.Split(',')[i]).Where(c => c != "")));
        }

        [Fact]
        public async Task SourceExportKeepsTheWholeColumnOfAUnitAfterOneWithAShorterSignal()
        {
            var tool = sorted.LoadResults();
            var units = tool.View.ResultsView.UnitCollection.GetAllUnits().OrderBy(u => u.Index).ToList();
            // The first unit's source signal ends halfway through the recording.
            var first = units[0].Unit.SourceSignal;
            var signal = await first.GetAsync();
            first.Set(signal.Take(signal.Length / 2).ToArray(), first.Tick);
            tool.Settings.SpikeSorter.ExportData = SettingsSpikeSorter.enExportData.Source;
            var stream = new MemoryStream();
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
            {
                await tool.SaveCsv(writer);
            }
            var rows = Encoding.UTF8.GetString(stream.ToArray()).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(l => l.Split(',')).ToList();
            // A column per unit after the time: the first unit's ends with its signal, the second unit's does not.
            Assert.Equal(new[] { signal.Length / 2, rows.Count }, new[] { 1, 2 }.Select(c => rows.Count(r => r[c] != "")));
        }

        [Fact]
        public void UnitsSavedAsXmlAndMatAndRoisSavedAsXmlReadBackTheSame()
        {
            var units = sorted.Tool.OutSortedUnits.Get();
            string xml = Path.Combine(sorted.Dir, "units.xml");
            Task.Run(() => UnitXmlMatlabIO.Export(xml, units, sorted.Truth.Tick, sorted.Truth.Duration)).Wait();
            UnitXmlMatlabIO.Import(xml, out var read, out long tick, out long duration);
            Assert.Equal(new[] { sorted.Truth.Tick, sorted.Truth.Duration }, new[] { tick, duration });
            Assert.Equal(units.Select(u => u.ID), read.Select(u => u.ID));
            Assert.Equal(units.Select(u => u.Time), read.Select(u => u.Time));
            Assert.Equal(units.Select(u => u.STA.GetKeys()), read.Select(u => u.STA.GetKeys()));

            string rois = Path.Combine(sorted.Dir, "rois.xml");
            RoiIO.Write(rois, sorted.Tool.OutRoiData.Get());
            Assert.Equal(sorted.Tool.OutRoiData.Get(), RoiIO.Read(rois));
        }

        [Fact]
        public async Task RedundancyRemovalWithoutLocalThreadsKeepsOneOfTwoCopiesOfAUnit()
        {
            var cells = sorted.Truth.Cells;
            var first = sorted.LoadResults();
            // A copy of a unit that separates less from the noise than the unit: it is the one dropped.
            var copy = UnitOf(sorted.LoadResults(), cells[0]);
            copy.Separability /= 2;
            var units = new List<NeuronUnit> { UnitOf(first, cells[0]), UnitOf(first, cells[1]), copy };
            var removal = new RedundancyRemoval(first.DataSource, sorted.Truth.Chip);

            // No local sorting threads (remote sorting only) are a setting of the sorter.
            var result = await removal.RemoveRedundantUnits(units, 0, CancellationToken.None);

            Assert.False(result.HasError);
            Assert.Equal(units.Take(2), result.UnitsAfterRedundancyRemoval.OrderBy(units.IndexOf));
        }

        [Fact]
        public async Task ConsistencyUpdateDropsRejectedUnitsAndRebuildsEditedOnes()
        {
            var tool = sorted.LoadResults();
            var collection = tool.View.ResultsView.UnitCollection;
            var edited = collection.GetAllUnits().Single(u => u.Unit == UnitOf(tool, sorted.Truth.Cells[0]));
            var rejected = collection.GetAllUnits().First(u => u != edited);
            collection.RejectUnit(rejected.Index);
            // What a lowered amplitude threshold in the unit panel does.
            var amplitudes = edited.Unit.Amplitude.OrderBy(a => a).ToList();
            edited.Unit.Peaks.Threshold = amplitudes[amplitudes.Count / 2];
            edited.HasChanged = true;
            var kept = edited.Unit.Time;

            await tool.RunConsistencyUpdate();

            var units = tool.OutSortedUnits.Get();
            Assert.Equal(collection.GetAllUnits().Count - 1, units.Count);
            Assert.DoesNotContain(rejected.Unit, units);
            var rebuilt = units.Single(u => u.Time.SequenceEqual(kept));
            Assert.Equal(new[] { sorted.Truth.Cells[0].Column, sorted.Truth.Cells[0].Row }, new[] { rebuilt.Column, rebuilt.Row });
        }

        [Fact]
        public void SpikeTimeIdentificationGivesNoUnitWithoutPeaksAwayFromTheSignalEdges()
        {
            // As SorterControl.DetectPeaks calls it, on the 10 µs grid (cutouts 500 µs either side of a peak).
            var sti = new SpikeTimeIdentification { FixedSeed = true };
            var signal = MathNet.Numerics.LinearAlgebra.Vector<double>.Build.Dense(1000);
            var info = new SorterControl.ProjectionInfo();
            Assert.Null(sti.GetSpikeUnit(signal, new List<Peak>(), 1, info, 50));
            var edges = new List<Peak> { new Peak(100, 8), new Peak(9900, 9) };
            Assert.Null(sti.GetSpikeUnit(signal, edges, 1, info, 50));
        }

        [Fact]
        public void PreprocessingGivesZeroForASensorWhoseSamplesAreAllEqual()
        {
            // Twenty frames of two sensors, the first flat. The filter is internal: it is made by reflection, along time as the tool makes it.
            var block = new DataBlock<double>(Enumerable.Range(0, 40).Select(i => i % 2 == 0 ? 5.0 : i % 7).ToArray(), new[] { 20, 1, 2 }, new DataBlockMeta());
            var type = typeof(ConnectedComponentsFilter).Assembly.GetType("Branelor.CMOS.SpikeSorter.DummyFileIO.PreprocessingFilter");
            ((BranelorFilterLib.IFilter)Activator.CreateInstance(type, 0)).Apply(block);
            Assert.Equal(Enumerable.Repeat(0.0, 20), block.Data.Where((v, i) => i % 2 == 0));
            Assert.DoesNotContain(block.Data, double.IsNaN);
        }

        [Fact]
        public void AComponentReachingTheLastFrameIsFlaggedOnTheRightFace()
        {
            // Two sensors by two over three frames, true in the last two: one component, in one segment (one core).
            var block = new DataBlock<bool>(Enumerable.Range(0, 12).Select(i => i >= 4).ToArray(), new[] { 3, 2, 2 }, new DataBlockMeta());
            var component = Assert.Single(new ConnectedComponentsFilter(0, 1).Apply(block));
            Assert.False(component.OnLeftFace);
            Assert.True(component.OnRightFace);
        }

        [Fact]
        public void SettingsDialogWritesThePresetBackOnOkOnly()
        {
            var settings = new SettingsSpikeSorterCollection();
            foreach (var ok in new[] { false, true })
            {
                using (var dialog = new DlgSettingsSorter(settings))
                {
                    // The first combo box holds the ROI detection presets; level 2 is 1 event/s, rejection 0.8.
                    Find<ComboBox>(dialog).First().SelectedIndex = 1;
                    var button = Find<Button>(dialog).Single(b => b.Text == (ok ? "OK" : "Cancel"));
                    typeof(Button).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });
                }
                Assert.Equal(ok ? new[] { 1m, 0.8m } : new[] { new SettingsSpikeSorterCollection().RoiDetection.EventsPerSec, new SettingsSpikeSorterCollection().RoiDetection.RejectThreshold },
                    new[] { settings.RoiDetection.EventsPerSec, settings.RoiDetection.RejectThreshold });
            }
        }

        [Fact]
        public void RoiMapIsNeitherRebuiltNorFreedWhileItIsDrawn()
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            var map = new RoiProcessingControl { Size = new Size(300, 300) };
            map.Finish();   // the test draws in place of the map's render thread
            Action setRois = () => typeof(RoiProcessingControl).GetMethod("SetRois", flags).Invoke(map, new object[] { sorted.Tool.OutRoiData.Get(), sorted.Reader.OutSensorData.CMosMeaMeta });
            Func<string, IBitmapLayer> layer = name => (IBitmapLayer)typeof(RoiProcessingControl).GetField(name, flags).GetValue(map);
            // True when the action waits while the layer is held (as a draw holds it) and ends once it is released.
            Func<IBitmapLayer, Action, bool> waitsFor = (held, action) =>
            {
                Task run = Task.Factory.StartNew(action, TaskCreationOptions.LongRunning);
                bool waited = !run.Wait(500);
                held.Unlock();
                return waited && run.Wait(5000);
            };
            setRois();

            // A draw stopped at a layer it waits for: rebuilding the layers waits until the draw is done.
            IBitmapLayer drawn = layer("activeOrFinished");
            drawn.Lock();
            Task draw = Task.Factory.StartNew(() => typeof(RoiProcessingControl).GetMethod("UpdateBitmap", flags).Invoke(map, null), TaskCreationOptions.LongRunning);
            Thread.Sleep(500);
            Assert.True(waitsFor(drawn, setRois));
            Assert.True(draw.Wait(5000));

            // Clearing the overlay and disposing the map free the overlay layer's bitmap only when no draw holds it.
            map.SetOverlayBitmap(new Bitmap(8, 8));
            IBitmapLayer overlay = layer("overlayBitmapLayer");
            overlay.Lock();
            Assert.True(waitsFor(overlay, map.ClearOverlay));
            overlay.Lock();
            Assert.True(waitsFor(overlay, map.Dispose));
        }

        [Fact]
        public void RoiMapKeepsDrawingAfterADrawFails()
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            using (var map = new RoiProcessingControl { Size = new Size(300, 300) })
            {
                typeof(RoiProcessingControl).GetMethod("SetRois", flags).Invoke(map, new object[] { sorted.Tool.OutRoiData.Get(), sorted.Reader.OutSensorData.CMosMeaMeta });
                // Shrunk below its margin, the map's picture box has no size, and drawing it fails.
                map.Size = new Size(10, 10);
                Thread.Sleep(500);
                Assert.False(((Task)typeof(RoiProcessingControl).GetField("updateThread", flags).GetValue(map)).IsCompleted);
                map.Finish();
            }
        }

        private static IEnumerable<T> Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T match)
                {
                    yield return match;
                }
                foreach (var inner in Find<T>(child))
                {
                    yield return inner;
                }
            }
        }
    }
}
