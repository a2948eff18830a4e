/*
 * Runs the network explorer tool on a synthetic recording whose cells, sensors and firing times
 * are known in advance. ProcessRecording writes the recording and loads its sensor data through
 * the shared reader. It then feeds each cell's true firing times in as a unit and processes,
 * keeping the truth for the assertions. One test checks that each STA's deepest trace lies at the
 * cell's sensor, that removing a unit clears the map overlay, and that an HDF5 save reads back
 * equal. The other drives the view's toolbar buttons and their events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.CMOS.Base;
using Branelor.CMOS.GuiTools;
using Branelor.CMOS.NetworkExplorer;
using Branelor.Hdf5.FileIO;
using RecordingStandIn;
using Reader = Branelor.CMOS.FileIO.Reader;
using Xunit;

namespace CMOSMEATools.Tests
{
    /// <summary>
    /// The network explorer (006) on a synthetic recording of the stand-in, its simulated cells as units.
    /// </summary>
    public class NetworkExplorerTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, which Dispose deletes with everything in it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "NetworkExplorerTests_" + Guid.NewGuid().ToString("N"));
        private readonly Reader reader = new Reader();
        /// <summary>
        /// Set by ProcessRecording; the tests compare against it afterwards.
        /// </summary>
        private RecordingTruth truth;

        public NetworkExplorerTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The reader is closed before the folder that holds its recording is deleted.
            reader.CloseFile();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Runs an async job on the pool and waits: the tool's controls install a WinForms synchronization
        /// context on the test thread, which has no message loop to resume awaits on.
        /// </summary>
        private static void Run(Func<Task> job)
        {
            // GetResult rethrows the job's own exception rather than an AggregateException.
            Task.Run(job).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loads a 2 s recording and runs the tool's processing (STAs, std-devs, unit list) with the cells as units.
        /// </summary>
        private NetworkExplorerTool ProcessRecording()
        {
            string path = Path.Combine(dir, "rec.cmcr");
            truth = Recording.Write(path, new RecordingOptions { Duration = 2000000 });
            // Set before OpenFile so it applies when the file is opened.
            reader.Settings.CorrectSensorOffsets = true;
            Run(async () =>
            {
                await reader.OpenFile(path, true);
                await reader.LoadSelectedSensorDataAsync(0, truth.Duration, CancellationToken.None);
            });
            var units = new DataBufferTimestamp(new Identifier(), "Units");
            foreach (var cell in truth.Cells)
            {
                // Each cell becomes a unit with its true firing times, so the STAs average over
                // known spikes.
                units.Add(new UnitInfo(cell.ID, cell.SensorID, "Unit " + cell.ID), cell.FiringTimes);
            }

            var tool = new NetworkExplorerTool("Network Explorer");
            // A minimum of one event keeps every cell as a unit, however few times it fires.
            tool.Settings.StaCreator.MinimumEventCount = 1;
            tool.InSensorData = reader.OutSensorData;
            tool.InTimeStampData = units;
            tool.ProcessingMode = enProcessingMode.Direct;
            tool.RawDataAvailable = true;
            tool.On = true;
            // The open-file step runs before processing, as when a file is opened in the program.
            tool.HandleOpenFile();
            Run(() => tool.ProcessAsync(CancellationToken.None, null));
            return tool;
        }

        [Fact]
        public void StaOfEachCellPeaksAtItsSensorAndResultsReadBackEqual()
        {
            var tool = ProcessRecording();
            tool.Settings.FootprintAnalyzer.SpikeDetector.Threshold = 3;
            Run(tool.ExtractFootprintsAsync);
            foreach (var cell in truth.Cells)
            {
                // Each region's sensors are flattened with s / Dims[2] as row and s % Dims[2] as
                // column (with Dims[2] = 4, s = 6 gives row 1, column 2), paired with the minimum
                // of their STA trace, and the most negative pair is taken.
                var deepest = tool.OutStaData.Get(cell.ID).Values
                    .SelectMany(b => Enumerable.Range(0, b.Dims[1] * b.Dims[2]).Select(s => Tuple.Create(b.Meta.SensorID[s / b.Dims[2], s % b.Dims[2]], b.Get(s / b.Dims[2], s % b.Dims[2]).Min())))
                    .OrderBy(t => t.Item2).First();
                // A cell's spike shows its deepest trough at its own sensor.
                Assert.Equal(cell.SensorID, deepest.Item1);
            }
            Assert.Equal(truth.Cells.Select(c => c.ID), tool.OutNetworkData.Keys.OrderBy(id => id));

            // A removed unit leaves the map's network overlay at once, and the file saved after it reads back.
            var overlay = typeof(MeaField).GetField("network", BindingFlags.NonPublic | BindingFlags.Instance);
            var field = tool.View.FootprintControl.SensorArray.Controls.OfType<MeaField>().Single();
            Assert.True(((IDictionary)overlay.GetValue(field)).Contains(1));
            // Removal acts on the selected unit, here unit 1, and must update the overlay at once.
            tool.View.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripButton>().Single(b => b.ToolTipText == "Remove selected Unit").PerformClick();
            Assert.False(((IDictionary)overlay.GetValue(field)).Contains(1));

            // A value set right before saving, so the settings comparison after loading also
            // covers it.
            tool.Settings.NetworkExplorer.FramesPerSingleStep = 7;
            string result = Path.Combine(dir, "res.cmtr");
            // Disposing the writer closes the file before Hdf5File.Open reads it.
            using (var writer = new Writer())
            {
                writer.Create(result);
                tool.SaveH5(writer);
            }
            var loaded = new NetworkExplorerTool("Loaded");
            // The loaded tool gets the same sensor data as the one that saved.
            loaded.InSensorData = reader.OutSensorData;
            var file = Hdf5File.Open(result, false);
            try
            {
                Assert.True(loaded.LoadH5(file.CustomData.Values.Single()).IsOK());
            }
            finally
            {
                // Closed in finally, so a failed load does not leave the file open for Dispose's
                // folder delete.
                file.Close();
            }

            Assert.Equal(tool.Settings, loaded.Settings);
            Assert.Equal(tool.OutStaData.GetStaUnitInfo(), loaded.OutStaData.GetStaUnitInfo());
            Assert.Equal(tool.OutNetworkData.Keys, loaded.OutNetworkData.Keys);
            // Per unit, the event counts and every region's STA data must match.
            foreach (int unit in tool.OutStaData.Keys)
            {
                Assert.Equal(tool.OutStaData.GetN(unit), loaded.OutStaData.GetN(unit));
                Assert.All(tool.OutStaData.Get(unit), roi => Assert.Equal(roi.Value.Data, loaded.OutStaData.Get(unit, roi.Key).Data));
            }
        }

        [Fact]
        public void ViewButtonsRemoveExportReanalyzeAndStop()
        {
            var tool = ProcessRecording();
            // Buttons keyed by tooltip; ToDictionary would throw if two tooltips were the same.
            var buttons = tool.View.Controls.OfType<ToolStrip>().Single().Items.OfType<ToolStripButton>().ToDictionary(b => b.ToolTipText);
            var list = tool.View.StaSelection.Controls.OfType<ListBox>().Single();
            Assert.Equal(truth.Cells.Count, list.Items.Count);

            // The first unit is selected by filling the list; removing it leaves it nowhere.
            buttons["Remove selected Unit"].PerformClick();
            Assert.False(tool.OutStaData.Contains(1));
            Assert.DoesNotContain(list.Items.Cast<UnitInfo>(), u => u.ID == 1);
            // After the removal, the selection moves on to the next unit.
            Assert.Equal(2, ((UnitInfo)list.SelectedItem).ID);

            var exports = new List<SettingsToolBase.enExportFormat>();
            tool.EvtExport += e => exports.Add(e.Format);
            buttons["Export Data"].PerformClick();
            // One click gives exactly one export event, in the tools-export format.
            Assert.Equal(SettingsToolBase.enExportFormat.ToolsExport, Assert.Single(exports));

            // Reanalyze asks the program to run the time range of the units; the same button then stops it.
            NetworkExplorerTool.ReanalyzeEventArgs reanalyze = null;
            tool.EvtReanalyzeTimeRange += e => reanalyze = e;
            buttons["Reanalyze Data"].PerformClick();
            var firings = truth.Cells.SelectMany(c => c.FiringTimes).ToList();
            // The requested range runs from the earliest to the latest firing over all cells.
            Assert.Equal(firings.Min(), reanalyze.From);
            Assert.Equal(firings.Max(), reanalyze.To);
            // The tool stays in its processing state while the reanalysis is pending.
            Assert.Equal(CMosToolBase.enState.ProcessData, tool.State);
            Assert.False(reanalyze.CancellationTokenSource.IsCancellationRequested);
            buttons["Reanalyze Data"].PerformClick();
            // The second click cancels through the token source handed out with the event.
            Assert.True(reanalyze.CancellationTokenSource.IsCancellationRequested);
        }
    }
}
