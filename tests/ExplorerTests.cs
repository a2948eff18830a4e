using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Branelor.CMOS.Base;
using Branelor.CMOS.GuiTools;
using Branelor.CMOS.RawDataExplorer;
using Branelor.CMOS.SpikeExplorer;
using RecordingStandIn;
using Reader = Branelor.CMOS.FileIO.Reader;
using Xunit;

namespace CMOSMEATools.Tests
{
    /// <summary>
    /// The spike explorer (007) and the raw data explorer (010) on a synthetic recording of the stand-in.
    /// </summary>
    public class ExplorerTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, and the Guid keeps the directories of
        /// repeated or parallel runs apart.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "ExplorerTests_" + Guid.NewGuid().ToString("N"));
        private readonly Reader reader = new Reader();

        public ExplorerTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The reader's file is closed first, before its directory is removed.
            reader.CloseFile();
            Directory.Delete(dir, true);
        }

        private async Task<RecordingTruth> LoadRecording(long duration)
        {
            string path = Path.Combine(dir, "rec.cmcr");
            // The returned truth holds the simulated cells, tick and duration that the assertions
            // compare against.
            var truth = Recording.Write(path, new RecordingOptions { Duration = duration });
            reader.Settings.CorrectSensorOffsets = true;
            await reader.OpenFile(path, true);
            // Loads from 0 to the duration the truth reports rather than the requested one.
            await reader.LoadSelectedSensorDataAsync(0, truth.Duration, CancellationToken.None);
            return truth;
        }

        [Fact]
        public async Task SpikeExplorerDetectsTheSimulatedSpikesAndExportsOneCsvRowPerSpike()
        {
            var truth = await LoadRecording(2000000);
            var tool = new SpikeExplorerTool("Spike Explorer");
            tool.InSensorData = reader.OutSensorData;
            tool.On = true;

            // Start Detection asks the program for the data; Stop cancels that run.
            CancellationTokenSource run = null;
            // Captures the token source of the run the first click starts, so the second click can
            // be seen to cancel it.
            tool.EvtPredecessorDataRequired += e => run = e.CancellationTokenSource;
            MethodInfo click = typeof(SpikeExplorerView).GetMethod("OnToolStripButtonStartStopProcessClick", BindingFlags.NonPublic | BindingFlags.Instance);
            click.Invoke(tool.View, new object[] { null, EventArgs.Empty });
            Assert.False(run.IsCancellationRequested);
            click.Invoke(tool.View, new object[] { null, EventArgs.Empty });
            Assert.True(run.IsCancellationRequested);

            // The detection checked below comes from this direct run, with no token to cancel it.
            await tool.ProcessAsync(CancellationToken.None, null);

            foreach (var cell in truth.Cells)
            {
                var found = tool.OutSpikeData.Get(cell.SensorID);
                // Every simulated firing time needs a detected spike on the same sensor within
                // 1000 µs.
                Assert.All(cell.FiringTimes, t => Assert.Contains(found, s => Math.Abs(s.TimeStamp - t) < 1000));
            }

            // The default export setting (All) writes every detected spike.
            string csv = Path.Combine(dir, "spikes.csv");
            tool.ExportASCII(csv, ",");
            string[] lines = File.ReadAllLines(csv);
            Assert.StartsWith("SensorID,TimeStamp [µs],-1000 µs,", lines[0]);
            Assert.Equal(tool.OutSpikeData.Count + 1, lines.Length);
            // Each row holds SensorID and TimeStamp plus one sample per tick of a 3000 µs window
            // starting at -1000 µs; with a 50 µs tick that is 2 + 60 = 62 fields.
            Assert.Equal(2 + 3000 / truth.Tick, lines[1].Split(',').Length);
        }

        [Fact]
        public void SpikeExplorerSettingsKeepAFractionalThreshold()
        {
            var settings = new SettingsSpikeExplorerCollection();
            // The threshold is typed into the control's numeric box, and the assertion after
            // disposal checks that 4.5 reached the settings unrounded.
            using (var control = new ControlSettingsSpikeExplorer(settings))
            {
                ((System.Windows.Forms.NumericUpDown)control.Controls.Find("numericUpDownThreshold", true).Single()).Value = 4.5m;
            }
            Assert.Equal(4.5, settings.SpikeDetector.Threshold);
        }

        [Fact]
        public async Task RawDataExplorerMovieCommandStepsTheFrames()
        {
            var truth = await LoadRecording(20000);
            var tool = new RawDataExplorerTool("RawData Explorer");
            tool.InSensorData = reader.OutSensorData;
            tool.InEventData = reader.OutEventData;
            tool.ProcessingMode = enProcessingMode.Direct;
            tool.On = true;
            tool.HandleOpenFile();
            await tool.ProcessAsync(CancellationToken.None, null);

            var frames = new List<long>();
            // Reading the private map creator lets EvtData record the timestamp of each frame the
            // movie shows.
            var mapCreator = (MapCreator)typeof(RawDataExplorerTool).GetField("mapCreator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tool);
            mapCreator.EvtData += e => frames.Add(e.TimeStamp);
            var states = new List<CMosToolBase.enState>();
            var finished = new TaskCompletionSource<bool>();
            tool.EvtState += e =>
            {
                states.Add(e.State);
                if (e.State == CMosToolBase.enState.Idle)
                {
                    finished.TrySetResult(true);
                }
            };

            // The play button of the view: from the frame cursor (middle of the segment) to its end.
            typeof(ExplorerView).GetMethod("OnToolStripButtonStartStopMovieClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tool.View, new object[] { null, EventArgs.Empty });
            // If Idle never comes, WhenAny returns the delay task and the assertion fails after 30
            // s.
            Assert.Same(finished.Task, await Task.WhenAny(finished.Task, Task.Delay(30000)));

            Assert.Equal(new List<CMosToolBase.enState> { CMosToolBase.enState.ProcessData, CMosToolBase.enState.Idle }, states);
            // Frames begin at 10000, the middle of the 20000 µs segment, and advance one tick
            // each, e.g. 10000, 10050, 10100 for a 50 µs tick.
            Assert.Equal(Enumerable.Range(0, frames.Count).Select(i => 10000 + i * truth.Tick), frames);
            // The movie stops at the last buffered timestamp.
            Assert.Equal(reader.OutSensorData.BufferedTo, frames.Last());
        }

        [Fact]
        public async Task RawDataExplorerLoopWhoseStartLiesPastItsEndEndsOnCancel()
        {
            await LoadRecording(20000);
            var tool = new RawDataExplorerTool("RawData Explorer");
            tool.InSensorData = reader.OutSensorData;
            tool.InEventData = reader.OutEventData;
            tool.HandleOpenFile();
            var cancel = new CancellationTokenSource();
            var finished = new TaskCompletionSource<bool>();
            tool.EvtState += e =>
            {
                if (e.State == CMosToolBase.enState.ProcessData)
                    cancel.Cancel();   // stopped as soon as it plays
                if (e.State == CMosToolBase.enState.Idle)
                    finished.TrySetResult(true);
            };

            // Not awaited; the end of the run is seen only through the Idle state, bounded by 5 s.
            tool.PlayMovieAsync(15000, 10000, true, cancel.Token);
            Assert.Same(finished.Task, await Task.WhenAny(finished.Task, Task.Delay(5000)));
        }
    }
}
