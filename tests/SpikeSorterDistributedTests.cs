/*
 * Tests of the spike sorter's remote sorting and of its result and ROI views. Each test gets a
 * fresh temporary folder and one shared Reader; Dispose closes the reader before deleting the
 * folder, because the recording it opened lies inside it. The remote test runs a
 * SorterClientManager and a SorterClient together and has DistributedSorterControl sort two ROIs,
 * then checks the client's units against a local ClientSorterControl sort with the same settings.
 * The view tests drive list selection, keys and toolbar buttons directly, reaching them through
 * Find, and a protected key handler through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.FileIO;
using Branelor.CMOS.SpikeSorter.Caching;
using Branelor.CMOS.SpikeSorter.Distributed;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SpikeSorter.ResultsView;
using Branelor.CMOS.SpikeSorter.RoiView;
using Branelor.CMOS.SpikeSorter.Settings;
using Branelor.CMOS.SpikeSorter.Utils;
using Branelor.CMOS.SpikeSorterClient;
using RecordingStandIn;
using Xunit;

namespace CMOSMEATools.Tests
{
    /// <summary>
    /// The spike sorter's remote sorting (host and sorter client in one process, over TCP on
    /// 127.0.0.1) and its results view.
    /// </summary>
    public class SpikeSorterDistributedTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own uniquely named
        /// folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "SpikeSorterDistributedTests_" + Guid.NewGuid().ToString("N"));
        private readonly Reader reader = new Reader();

        public SpikeSorterDistributedTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            reader.CloseFile();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A 3 × 3 sensor ROI (0-based sensors) centred on a sensor given 1-based.
        /// </summary>
        private static SpatialRoi Roi3x3(int column, int row)
        {
            // Converts the 1-based centre to 0-based and takes one sensor either side. For
            // example, (16, 24) gives x 14 to 16 and y 22 to 24: nine points, listed column by
            // column.
            return new SpatialRoi(from x in Enumerable.Range(column - 2, 3) from y in Enumerable.Range(row - 2, 3) select new Point2(x, y));
        }

        private static IEnumerable<string> Times(IEnumerable<NeuronUnit> units)
        {
            // Turns each unit into one comma-joined string of its spike times and sorts these
            // strings. Two unit lists then compare equal whatever their order or IDs.
            return units.Select(u => string.Join(",", u.Time)).OrderBy(x => x);
        }

        [Fact]
        public async Task ClientSortsTheRoiItIsSentAndTheHostRunFinishesWithItsUnits()
        {
            string path = Path.Combine(dir, "rec.cmcr");
            var truth = Recording.Write(path, new RecordingOptions { Duration = 3000000 });
            await reader.OpenFile(path, true);
            var source = new ReaderWrapper(reader, null, null);
            // Fixed ICA start, so the client's units can be compared with a local sort.
            var settings = new SettingsSpikeSorterCollection();
            settings.SorterGeneral.IcaFixedInitialization = true;
            var rois = new List<SpatialRoi> { Roi3x3(16, 24), Roi3x3(6, 6) };

            using (var manager = new SorterClientManager(settings))
            using (var clientRun = new CancellationTokenSource())
            {
                manager.Enabled = true;
                // The manager learns the chip and the source before any client connects.
                manager.Initialize(truth.Chip, source.SourceInfo);
                var client = new SorterClient(new ApplicationSettings
                {
                    DefaultConnectionProtocol = ApplicationSettings.enConnectionProtocol.TCP,
                    DefaultIPAddress = IPAddress.Loopback
                }) { NumWorkers = 1 };
                // The client keeps running until clientRun is cancelled further down. It is then
                // awaited, so no client outlives the test.
                var clientTask = client.RunAsync(clientRun.Token);
                // Polls up to 100 times, 100 ms apart (about 10 s), for the client to register
                // with the manager.
                for (int i = 0; i < 100 && manager.Clients.Count == 0; i++)
                {
                    await Task.Delay(100);
                }
                Assert.Single(manager.Clients);

                // One local thread takes the first ROI, the client is sent the second; with
                // 1 s batches the host sends the client's ROI in three slices.
                var control = new DistributedSorterControl(manager, source, truth.Chip, 1) { MaxBatchDuration = 1000000 };
                // Maps each ROI index to the name reported when that ROI started. The client runs
                // in this process, so ROI 1 is expected under the machine's name.
                var started = new Dictionary<int, string>();
                control.EvtRoiStarted += (s, e) => started[e.RoiIndex] = e.ClientName;
                List<NeuronUnit> clientUnits = null;
                manager.EvtClientFinishedRoi += (s, e) => clientUnits = e.Result.Units;
                // Runs on the thread pool with a three-minute limit. If the delay finishes first,
                // Assert.Same fails instead of the test hanging.
                var run = Task.Run(() => control.RunSorting(rois, new DataCache(), CancellationToken.None, null));
                Assert.Same(run, await Task.WhenAny(run, Task.Delay(180000)));

                Assert.Equal(Environment.MachineName, started[1]);
                Assert.NotEmpty(clientUnits);
                Assert.All(clientUnits, u => Assert.True(u.SourceSignal.Duration > 0));
                var hostUnits = run.Result.Where(u => u.RoiIndex == 1).ToList();
                Assert.NotEmpty(hostUnits);
                // Every host unit of ROI 1 carries the ID of one of the client's units, so the
                // host's result comes from what the client sent back.
                Assert.All(hostUnits, u => Assert.Contains(clientUnits, c => c.ID == u.ID));
                // After the run, the client holds no outstanding job.
                Assert.Empty(manager.Clients.Values.Single().Jobs);

                // The client sorted with the host's settings and data, as a local sort does.
                var local = new ClientSorterControl(source, truth.Chip);
                local.ApplySettings(settings.SorterGeneral, settings.PeakDetection, settings.PostProcessing);
                // Sorts ROI index 1 locally. Because ICA starts from a fixed initialization, the
                // spike times must equal the client's.
                var reference = await local.SortRoiAsync(1, rois[1], CancellationToken.None);
                Assert.Equal(Times(reference.Units), Times(clientUnits));

                clientRun.Cancel();
                await clientTask;
            }
        }

        /// <summary>
        /// A unit with a 3 × 3 ROI and twenty peaks.
        /// </summary>
        private static NeuronUnit MakeUnit(int column, int row)
        {
            // Peaks fall at 0, 50000, …, 950000 with amplitudes cycling through -5, -6, -7 and -8,
            // each with a 30-sample cutout. The 100000 zero samples at tick 10 span 1000000, the
            // same numbers the view tests pass to DataSourceInfo.
            var unit = new NeuronUnit(0, Roi3x3(column, row), new Dictionary<int, double[]>()) { Column = column, Row = row };
            unit.Peaks.Set(Enumerable.Range(0, 20).Select(i => new SourcePeak(i * 50000L, -5 - i % 4, new double[30], true)).ToList(), 10, false);
            unit.SourceSignal.Set(new double[100000], 10);
            return unit;
        }

        [Fact]
        public void RejectingUnitsInTheUnitListAndUndoingLeavesThemAsTheyWere()
        {
            var mea = new SettingsCMOSMea(enChipType.MEA1K);
            // Units with indexes 0 to 2 sit at columns 6, 14 and 22, all in row 6.
            var units = new AnalysisUnitCollection(Enumerable.Range(0, 3).Select(i => new AnalysisUnit(i) { Unit = MakeUnit(6 + 8 * i, 6) }).ToList());
            var info = new DataSourceInfo(mea.SensorFrame, 10, 1000000, mea.Type, Guid.NewGuid());
            using (var view = new SorterResultsView(new SettingsSpikeSorterCollection()))
            {
                view.SetSortingResult(units, new RoiDataSource(info, null), mea);
                var list = Find<ListBox>(view).Single();
                // Clears the selection first, so exactly units 0 and 2 end up selected.
                list.ClearSelected();
                list.SetSelected(0, true);
                list.SetSelected(2, true);

                // Delete in the list toggles rejection of the selected units.
                typeof(Control).GetMethod("OnPreviewKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(list, new object[] { new PreviewKeyDownEventArgs(Keys.Delete) });
                // Orders by Index, so the expected flags are unit 0 rejected, unit 1 kept, unit 2
                // rejected.
                Assert.Equal(new[] { true, false, true }, units.GetAllUnits().OrderBy(x => x.Index).Select(x => x.Rejected));

                var undo = Find<ToolStrip>(view).SelectMany(x => x.Items.OfType<ToolStripButton>()).Single(x => x.Name == "toolStripButtonUndo");
                Assert.True(undo.Enabled);
                undo.PerformClick();
                Assert.All(units.GetAllUnits(), x => Assert.False(x.Rejected));
                // Undo also restores the view's unit order, not just the flags.
                Assert.Equal(new[] { 0, 1, 2 }, units.View.Select(x => x.Index));
                // The single rejection step was the only history entry, so nothing is left to
                // undo.
                Assert.False(units.History.CanUndo());
            }
        }

        [Fact]
        public void UndoingARejectionOfSeveralUnitsKeepsAUnitRejectedBeforeRejected()
        {
            var units = new AnalysisUnitCollection(Enumerable.Range(0, 3).Select(i => new AnalysisUnit(i) { Unit = MakeUnit(6 + 8 * i, 6) }).ToList());
            // Precondition: unit 0 is already rejected before the joint rejection.
            units.RejectUnit(0);
            // As the results view does when one of two selected units is already rejected.
            units.RejectUnits(new List<int> { 0, 1 }, true);
            // Undoing the joint rejection unrejects only unit 1; unit 0 keeps its earlier
            // rejection.
            units.History.Undo();
            Assert.Equal(new[] { true, false, false }, units.GetAllUnits().OrderBy(x => x.Index).Select(x => x.Rejected));
        }

        [Fact]
        public void TheUnitListShowsEveryUnitOfAResultWithTheRejectedAndNoneOfAnEmptyResult()
        {
            var mea = new SettingsCMOSMea(enChipType.MEA1K);
            var info = new DataSourceInfo(mea.SensorFrame, 10, 1000000, mea.Type, Guid.NewGuid());
            using (var view = new SorterResultsView(new SettingsSpikeSorterCollection()))
            {
                // Unit 1 is rejected, yet it still counts among the three list items.
                var units = new AnalysisUnitCollection(Enumerable.Range(0, 3).Select(i => new AnalysisUnit(i) { Unit = MakeUnit(6 + 8 * i, 6), Rejected = i == 1 }).ToList());
                view.SetSortingResult(units, new RoiDataSource(info, null), mea);
                var list = Find<ListBox>(view).Single();
                Assert.Equal(3, list.Items.Count);
                // An empty collection must clear the previous result's items from the list.
                view.SetSortingResult(new AnalysisUnitCollection(new List<AnalysisUnit>()), new RoiDataSource(info, null), mea);
                Assert.Empty(list.Items);
            }
        }

        [Fact]
        public void StartIsOfferedOnlyWithRawDataAndStopStaysWhileARunLasts()
        {
            using (var manager = new SorterClientManager(new SettingsSpikeSorterCollection()))
            using (var view = new SorterRoiView(manager))
            {
                var button = Find<ToolStrip>(view).SelectMany(x => x.Items.OfType<ToolStripButton>()).Single(x => x.Name == "toolStripButtonStartStopProcess");
                // State, raw-data availability and mode are set in this order. Idle with no raw
                // data must leave Start disabled.
                view.SetState(SorterRoiView.enState.Idle);
                view.SetRawDataAvailable(false);
                view.SetMode(enProcessingMode.Direct);
                Assert.False(button.Enabled);

                view.SetRawDataAvailable(true);
                // While the run lasts, the button stays enabled as Stop, here in batch mode.
                view.SetState(SorterRoiView.enState.ProcessData);
                view.SetMode(enProcessingMode.Batch);
                Assert.True(button.Enabled);
            }
        }

        [Fact]
        public void UnitOverlayWithoutContentOfASingleRowRoiIsMade()
        {
            var creator = new OverlayCreator();
            creator.Initialize(new SettingsCMOSMea(enChipType.MEA1K));
            OverlayCreator.OverlayEventArgs made = null;
            creator.EvtNewMap += (s, e) => made = e;
            // The ROI covers x 4 to 6 on row 5 only: three sensors and a single row.
            var unit = new NeuronUnit(0, new SpatialRoi(Enumerable.Range(4, 3).Select(x => new Point2(x, 5))), new Dictionary<int, double[]>());
            creator.GenerateUnitOverlay(OverlayCreator.enOverlay.None, unit, 100, 100);
            // made stays null if EvtNewMap is never raised. The ?. operator turns that into an
            // assertion failure rather than an exception.
            Assert.NotNull(made?.Bitmap);
        }

        /// <summary>
        /// Walks the control tree depth first. A matching control is yielded before its own
        /// descendants, and matching controls are still searched for nested matches.
        /// </summary>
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
