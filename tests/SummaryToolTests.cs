/*
 * Drives the activity summary tool on a synthetic one-second recording through its view, as a user
 * would: toolbar buttons, interval drags, the settings control and the instrument tree. The view's
 * private charts and controls are read by reflection. Each test gets a fresh recording file,
 * reader and tool from the constructor, and Dispose closes and deletes them. The assertions check
 * the tool's output against the recording's known firing times and duration. These cover spike
 * counts per sensor and per 10 ms bin, clamped segments and windows, and which tools the tree
 * selects or connects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.AnalysisTree;
using Branelor.CMOS.SummaryTool;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using Branelor.TChart.FastLine;
using RecordingStandIn;
using Reader = Branelor.CMOS.FileIO.Reader;
using Xunit;

namespace CMOSMEATools.Tests
{
    /// <summary>
    /// The activity summary (009) on a synthetic recording of the stand-in, driven through its view as a user would.
    /// </summary>
    public class SummaryToolTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets a new name, so the tests never share a recording file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "SummaryToolTests_" + Guid.NewGuid() + ".cmcr");
        private readonly Reader reader = new Reader();
        private readonly SummaryTool tool;
        private readonly RecordingTruth truth;

        /// <summary>
        /// The tool's inputs are wired to the reader's outputs before HandleOpenFile is called. The
        /// file is opened on a worker thread, and the constructor waits for it.
        /// </summary>
        public SummaryToolTests()
        {
            tool = new SummaryTool("Activity Summary");
            truth = Recording.Write(path, new RecordingOptions { Duration = 1000000 });
            Task.Run(() => reader.OpenFile(path, true)).Wait();
            tool.InSensorData = reader.OutSensorData;
            tool.InEventData = reader.OutEventData;
            tool.HandleOpenFile();
        }

        /// <summary>
        /// Closes the reader first, then deletes the recording that the constructor wrote.
        /// </summary>
        public void Dispose()
        {
            reader.CloseFile();
            File.Delete(path);
        }

        /// <summary>
        /// Reads a non-public property or field (the view keeps its charts and the tool its count map to itself).
        /// </summary>
        private static object Get(object owner, string name)
        {
            // Tries properties first, then fields, public or not. A name that is neither makes
            // GetField return null, and the call then throws.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            var property = owner.GetType().GetProperty(name, flags);
            return property != null ? property.GetValue(owner) : owner.GetType().GetField(name, flags).GetValue(owner);
        }

        [Fact]
        public async Task SummaryCountsTheSimulatedSpikesPerBinAndPerSensor()
        {
            var commands = new List<SummaryTool.enCommand>();
            // Records every command the tool raises, so the assertions can see what each click
            // asked for.
            tool.EvtCommand += e => commands.Add(e.Command);
            tool.View.SetMode(Branelor.CMOS.Base.enProcessingMode.Direct);
            tool.View.SetRawDataAvailable(true);
            var button = (ToolStripButton)Get(tool.View, "toolStripButtonCreateSummary");
            // In direct mode with raw data available, the create button asks for a summary to
            // start.
            button.PerformClick();
            Assert.Equal(SummaryTool.enCommand.StartCreateSummary, Assert.Single(commands));

            // What the program does on that command: load the recording and run the tool over it.
            await reader.LoadSelectedSensorDataAsync(0, truth.Duration, CancellationToken.None);
            // Once the tool is set to its create task, the same button asks for a stop instead.
            tool.SetTask(SummaryTool.enTask.CreateSummary);
            button.PerformClick();
            Assert.Equal(SummaryTool.enCommand.Stop, commands.Last());
            await tool.ProcessAsync(CancellationToken.None, null);

            // Every simulated firing is found on its cell's sensor; the map counts the spikes per sensor.
            var spikes = tool.OutSpikeData.Get();
            var chip = reader.OutSensorData.CMosMeaMeta;
            var packets = (Dictionary<int, RawDataPacket<int>>)Get(tool, "lastActivityPackets");
            // Exactly one packet is expected, and its first chunk holds the spike count map per
            // sensor.
            int[] map = packets.Values.Single().Chunks[0].Data;
            foreach (var cell in truth.Cells.Where(c => c.FiringTimes.Count > 0))
            {
                var found = spikes[cell.SensorID].Select(s => s.TimeStamp).ToList();
                // Each firing time may be off by up to one sample tick.
                Assert.All(cell.FiringTimes, t => Assert.Contains(found, f => Math.Abs(f - t) <= truth.Tick));
                // The map is indexed by the sensor's position in the frame, not by its sensor ID.
                Assert.Equal(found.Count, map[chip.GetFrameDataIndex(chip.SensorFrame, cell.SensorID)]);
            }
            // Equal totals show that the map counts no spikes beyond those in the spike data.
            Assert.Equal(spikes.Values.Sum(s => s.Count), map.Sum());

            // The activity chart holds one bar per 10 ms bin with the spikes of that bin.
            var chart = ((FastLine)Get(tool.View, "OverallActivity")).Controls.OfType<Steema.TeeChart.TChart>().Single();
            var bins = chart.Series[0].YValues.ToArray();
            // The duration of 1000000 divided by the bin width of 10000 gives 100 bins.
            Assert.Equal(100, bins.Length);
            for (int b = 0; b < bins.Length; b++)
            {
                // Integer division puts a spike at time 25300 into bin 2.
                Assert.Equal(spikes.Values.SelectMany(s => s).Count(s => s.TimeStamp / 10000 == b), (int)bins[b]);
            }
        }

        [Fact]
        public void SegmentDraggedPastTheEndIsClamped()
        {
            var segments = new List<Tuple<long, long>>();
            tool.EvtSegmentChanged += e => segments.Add(Tuple.Create(e.From, e.To));
            var intervals = ((FastLine)Get(tool.View, "OverallActivity")).Intervals;
            // The interval's changed handler is invoked directly, as a drag on the chart's
            // interval would invoke it.
            var dragged = (Action<Interval.IntervalChangedEventArgs>)Get(intervals, "EvtIntervalChanged");

            // A segment 300000 wide that runs past the end at 1000000 comes back as 700000 to
            // 1000000, keeping its width. A segment starting at -2000 comes back as 0 to 5000.
            dragged(new Interval.IntervalChangedEventArgs(900000, 1200000));
            dragged(new Interval.IntervalChangedEventArgs(-2000, 3000));

            Assert.Equal(new[] { Tuple.Create(700000L, 1000000L), Tuple.Create(0L, 5000L) }, segments);
            Assert.Equal(0, tool.SegmentFrom);
            Assert.Equal(5000, tool.SegmentTo);

            // The results written carry the segment as their time range.
            string results = Path.ChangeExtension(path, ".cmtr");
            using (var writer = new Writer())
            {
                writer.Create(results);
                tool.SaveH5(writer);
            }
            var resultReader = new Reader();
            Task.Run(() => resultReader.OpenFile(results, false)).Wait();
            // Saves and then loads into the same tool. The status prints as "OK", and the segment
            // becomes the spike data's time range.
            Assert.Equal("OK", tool.LoadH5(resultReader.FileMeta.CustomData.Values.Single()).ToString());
            resultReader.CloseFile();
            File.Delete(results);
            Assert.Equal(0, tool.OutSpikeData.From);
            Assert.Equal(5000, tool.OutSpikeData.To);
        }

        [Fact]
        public void ManualSteppingStopsAtTheRecordingsStartAndEnd()
        {
            // The windows the view reports (its event is internal), next to the tool's own handler.
            var windows = new List<Tuple<double, double>>();
            // The event is non-public, so the handler is added through its add method. It is built
            // from the Action as a delegate of the event's own type.
            var reported = tool.View.GetType().GetEvent("EvtActivityDisplayRoiChanged", BindingFlags.Instance | BindingFlags.NonPublic);
            Action<EventArgs> record = e => windows.Add(Tuple.Create((double)Get(e, "From"), (double)Get(e, "To")));
            reported.AddMethod.Invoke(tool.View, new object[] { Delegate.CreateDelegate(reported.EventHandlerType, record.Target, record.Method) });
            var dragged = (Action<Interval.IntervalChangedEventArgs>)Get(((FastLine)Get(tool.View, "OverallActivity")).Intervals, "EvtIntervalChanged");

            // A 500 ms window at 300 ms, not a whole multiple of its length, stepped back, then forward.
            dragged(new Interval.IntervalChangedEventArgs(300000, 800000));
            // Only the extreme windows reported are asserted, so the check holds whichever of the
            // three clicks reaches the start.
            for (int i = 0; i < 3; i++)
                ((ToolStripButton)Get(tool.View, "toolStripButtonPreviousEvent")).PerformClick();
            // The lowest start reported must be exactly 0, not below it.
            Assert.Equal(0, windows.Min(w => w.Item1));
            // Puts the window back at the same place before stepping the other way.
            dragged(new Interval.IntervalChangedEventArgs(300000, 800000));
            for (int i = 0; i < 3; i++)
                ((ToolStripButton)Get(tool.View, "toolStripButtonNextEvent")).PerformClick();
            // Likewise, the highest end must be exactly the recording's duration, not past it.
            Assert.Equal(truth.Duration, windows.Max(w => w.Item2));
        }

        [Fact]
        public void SettingsDialogEditsTheDetectorBinningAndMap()
        {
            // The control edits the settings object it is given, so the changes show in
            // tool.Settings without any OK step.
            var control = new ControlSettingsSummaryTool(tool.Settings, false);
            Func<string, Control> find = name => control.Controls.Find(name, true).Single();
            ((NumericUpDown)find("numericUpDownThreshold")).Value = 5.5m;
            ((NumericUpDown)find("numericUpDownDetectionDeadTime")).Value = 2;
            ((NumericUpDown)find("numericUpDownBinSize")).Value = 20;
            ((ComboBox)find("comboBoxColorMap")).SelectedItem = "BlackYellow";
            ((CheckBox)find("checkBoxColorMapInvert")).Checked = true;

            Assert.Equal(5.5, tool.Settings.SpikeDetectorSettings.Threshold);
            // The dead time and bin size, entered as 2 and 20, are stored multiplied by 1000.
            Assert.Equal(2000, tool.Settings.SpikeDetectorSettings.DeadTime);
            Assert.Equal(20000, tool.Settings.SummaryToolSettings.SpikeCountBinning);
            Assert.Equal("BlackYellow", tool.Settings.MapCreatorSettings.ColorMap.ToString());
            Assert.True(tool.Settings.MapCreatorSettings.InvertMap);
        }

        [Fact]
        public void TreeClickSwitchesTheToolAndCyclesTheNetworkSource()
        {
            // Resets the tree states so that the first click starts from a known selection.
            tool.ResetInstrumentStates();
            var selections = new List<IReadOnlyDictionary<SummaryTool.enTool, bool>>();
            var connections = new List<Tuple<SummaryTool.enTool, bool>>();
            tool.EvtToolTreeSelectionChanged += e => selections.Add(e.ToolStates);
            tool.EvtToolTreeConnectionChanged += e => connections.Add(Tuple.Create(e.Source, e.Connected));

            var tree = (AnalysisTree)Get(tool.View, "InstrumentTree");
            // The tree is undocked and given a fixed size, so its node positions do not depend on
            // a parent.
            tree.Dock = DockStyle.None;
            tree.Size = new System.Drawing.Size(405, 405);
            Action<SummaryTool.enTool> click = t =>
            {
                var node = tree.Root.Map(n => n, false, false).First(n => n.ID == (int)t);
                // Clicks the centre of the node, worked out from its location and size.
                var at = (System.Drawing.Point)Get(node, "Location") + new System.Drawing.Size((int)Get(node, "Width") / 2, (int)Get(node, "Height") / 2);
                // OnMouseClick is protected, so it is called by reflection in place of a real
                // mouse click.
                typeof(Control).GetMethod("OnMouseClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 1, at.X, at.Y, 0) });
            };

            click(SummaryTool.enTool.Filter);
            // The first click selects the filter, and the spike explorer is reported as not
            // selected.
            Assert.True(selections.Single()[SummaryTool.enTool.Filter]);
            Assert.False(selections.Single()[SummaryTool.enTool.SpikeExplorer]);
            click(SummaryTool.enTool.Filter);
            // A second click on the same node clears its selection.
            Assert.False(selections[1][SummaryTool.enTool.Filter]);

            // The network node takes its time stamps from the spike explorer, then the sorter, then nothing.
            click(SummaryTool.enTool.NetworkExplorer);
            click(SummaryTool.enTool.NetworkExplorer);
            // Two clicks give exactly two connection events: the spike explorer first, then the
            // sorter.
            Assert.Equal(new[] { Tuple.Create(SummaryTool.enTool.SpikeExplorer, true), Tuple.Create(SummaryTool.enTool.SpikeSorter, true) }, connections);
        }
    }
}
