/*
 * Exercises the analysis-tool framework through small test subclasses. One test drives a tool
 * through processing, clearing and UI locking, recording its events and view callbacks in the
 * order they arrive. One writes a settings object to an HDF5 file and reads it back into a fresh
 * instance. One fills spike and timestamp buffers and checks grouping, a byte-level copy, buffer
 * state events and unit selection. Each test builds its own objects and file, so no test depends
 * on another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using Branelor.Tools;
using Xunit;

namespace CMOSMEATools.Tests
{
    public class ToolFrameworkTests
    {
        /// <summary>
        /// Minimal concrete tool whose processing writes to one spike buffer. OnSetState appends
        /// each state it is given to Log, so the test can compare the view-side order with the
        /// events raised outward.
        /// </summary>
        private class TestTool : CMosAnalysisToolBase
        {
            public readonly List<string> Log = new List<string>();

            public TestTool() : base(new Identifier("TestTool", Guid.NewGuid(), "Test", Guid.NewGuid())) { }
            public override bool On { get; set; } = true;
            public DataBufferSpike Output { get; } = new DataBufferSpike(new Identifier(), "Out");
            public void RequestData(CancellationTokenSource cts) { NotifyPredecessorDataRequired(cts); }
            protected override void OnSetState() { Log.Add("view " + State); }
            protected override void OnModeChanged(enProcessingMode mode) { }
            protected override void OnRawDataAvailable(bool available) { }
            /// <summary>
            /// Reports progress twice and moves the interval timestamp to 600 and then to 1000.
            /// UpdateAnalysisTimestamps stamps Output up to 1000, and the test reads back From as
            /// 200, the interval start. Because clearing Output makes the interval undone again,
            /// completion is judged from this buffer's stamps.
            /// </summary>
            protected override void Process(CancellationToken cancellationToken, IProgress<int> progress)
            {
                progress.Report(50);
                SetIntervalTimeStamp(600);
                progress.Report(100);
                SetIntervalTimeStamp(1000);
                UpdateAnalysisTimestamps(Output, 1000);
            }
            /// <summary>
            /// Emptying Output through ClearBuffer is what the test relies on to make the finished
            /// interval count as undone again.
            /// </summary>
            public override void Clear() { ClearBuffer(Output); }
            public override void SaveH5(Writer writer) { }
            public override void SaveTemplateH5(Writer writer) { }
            public override ResultTuple LoadH5(Hdf5Group group) { return ResultTuple.CreateOkTuple(); }
            public override void LoadTemplateH5(Hdf5Group group) { }
        }

        /// <summary>
        /// Smallest concrete settings class: every value the test persists comes from the base
        /// class, and Copy does nothing because no test copies.
        /// </summary>
        private class TestSettings : SettingsToolBase
        {
            public override List<string> SelectableExportFormats => new List<string>();
            public override List<string> SelectableExport => new List<string>();
            public override void Copy(SettingsBase copyFrom) { }
        }

        [Fact]
        public void ToolRunsThroughStatesEventsAndIntervals()
        {
            var tool = new TestTool();
            var events = new List<string>();
            tool.EvtState += e => events.Add("state " + e.State);
            tool.EvtProgress += e => events.Add("progress " + e.Progress);
            tool.EvtPredecessorDataRequired += e => events.Add("data " + (e.CancellationTokenSource != null));
            // Interval 1 covers 200 to 1000; before processing nothing covers it, so the first
            // IsAnalysisComplete must be false.
            var todo = new AnalysisInfo();
            todo.Intervals.Add(1, new AnalysisInfo.Interval { ID = 1, From = 200, To = 1000 });
            tool.SetInterval(todo.Intervals[1]);
            Assert.False(tool.IsAnalysisComplete(todo.Intervals));

            var reported = new List<int>();
            // Task.Run starts ProcessAsync on the thread pool without the test's synchronization
            // context, so Wait blocks only until processing ends. SyncProgress records each value
            // during Report itself, so the list is complete once Wait returns.
            Task.Run(() => tool.ProcessAsync(CancellationToken.None, new SyncProgress(reported))).Wait();

            // Both progress events fall between Busy and Idle, and the view callbacks see the same
            // two states in the same order.
            Assert.Equal(new[] { "state Busy", "progress 50", "progress 100", "state Idle" }, events);
            Assert.Equal(new[] { "view Busy", "view Idle" }, tool.Log);
            Assert.Equal(new[] { 50, 100 }, reported);
            Assert.True(tool.IsAnalysisComplete(todo.Intervals));
            Assert.Equal(new[] { 200L, 1000L }, new[] { tool.Output.From, tool.Output.To });

            // Clearing an output buffer makes the interval undone again.
            tool.Clear();
            Assert.False(tool.IsAnalysisComplete(todo.Intervals));

            // Only an idle tool is locked and only a locked one unlocked; asking for data waits.
            events.Clear();
            // Trace: the first false turns Idle into Disabled, the second changes nothing, and
            // true returns to Idle. RequestData raises BusyPredecessor and then the data request
            // carrying its token source. The last false, made while BusyPredecessor, raises
            // nothing.
            tool.EnableUI(false);
            tool.EnableUI(false);
            tool.EnableUI(true);
            tool.RequestData(new CancellationTokenSource());
            tool.EnableUI(false);
            Assert.Equal(new[] { "state Disabled", "state Idle", "state BusyPredecessor", "data True" }, events);
        }

        /// <summary>
        /// Records reports synchronously. Progress&lt;int&gt; would post each callback
        /// asynchronously, so its values could still be arriving when the asserts run.
        /// </summary>
        private class SyncProgress : IProgress<int>
        {
            private readonly List<int> values;
            public SyncProgress(List<int> values) { this.values = values; }
            public void Report(int value) { values.Add(value); }
        }

        [Fact]
        public void SettingsSurviveHdf5WithTheirStrings()
        {
            // The file name carries a fresh Guid, so runs never share a file; the finally block
            // deletes it.
            string file = Path.Combine(Path.GetTempPath(), "toolframework_" + Guid.NewGuid().ToString("N") + ".cmtr");
            // Each checked field gets a non-default value, so the round trip cannot pass just by
            // reading defaults. Version 2 is written on the dataset and later handed back to
            // ToObject.
            var settings = new TestSettings { ID = new Identifier("TestSettings", Guid.NewGuid(), "Settings", Guid.NewGuid()), Version = 2, On = true, ExportFormat = SettingsToolBase.enExportFormat.Csv, Export = SettingsToolBase.enExport.Selected };
            // Disposing the writer closes the file before the reader opens it.
            using (var writer = new Writer())
            {
                writer.Create(file);
                var group = writer.AddSourceGroup(new Identifier("Tool", Guid.NewGuid(), "Tool", Guid.NewGuid()), new DataSourceMeta(1, 0, 0));
                // One element, with the settings' own HDF5 type and the byte array from ToArray.
                writer.WriteCustomDataset(group, settings.ID, settings.Version, settings.GetH5DataType(), new ulong[] { 1 }, settings.ToArray());
            }

            var read = new TestSettings();
            var reader = new Reader();
            try
            {
                reader.Open(file);
                // The single custom group holds the dataset named "Settings", the name also given
                // in the settings' Identifier.
                var dataset = reader.File.CustomData.Values.Single().Datasets.Single(d => d.Name == "Settings");
                // ToObject gets the raw bytes together with the version stored in the dataset's
                // Version attribute.
                read.ToObject(dataset.ReadByteArray().Data, (int)dataset.Attributes["Version"].Value);
            }
            finally
            {
                // Closes the file and deletes it even when opening or reading fails.
                reader.Close();
                File.Delete(file);
            }
            Assert.Equal(new object[] { true, SettingsToolBase.enExportFormat.Csv, SettingsToolBase.enExport.Selected },
                         new object[] { read.On, read.ExportFormat, read.Export });
        }

        [Fact]
        public void SpikeAndTimestampBuffersGroupWhatWasAddedAndReportSelection()
        {
            var spikes = new DataBufferSpike(new Identifier(), "Spikes");
            spikes.Meta = new InfoSpike { Tick = 50, PreInterval = 50, PostInterval = 50 };
            var states = new List<DataBufferBase.enState>();
            spikes.EvtState += e => states.Add(e.State);
            // Three Adds in three forms: a dictionary, a new channel 7, and more for the existing
            // channel 3.
            spikes.Add(new Dictionary<int, List<DataSpike>> { [3] = new List<DataSpike> { new DataSpike(3, 100, new[] { 1.0, 2.0 }) } });
            spikes.Add(7, new List<DataSpike> { new DataSpike(7, 300, new[] { 5.0, 6.0 }) });
            spikes.Add(3, new List<DataSpike> { new DataSpike(3, 200, new[] { 3.0, 4.0 }) });
            // The later Add for channel 3 is appended after its first spike rather than replacing
            // it.
            Assert.Equal(new[] { 100L, 200L }, spikes.Get(3).Select(s => s.TimeStamp));
            // An unknown channel gives an empty sequence, not null.
            Assert.Empty(spikes.Get(9));
            Assert.Equal(new Dictionary<int, int> { [3] = 2, [7] = 1 }, spikes.GetCount());

            var copy = new DataBufferSpike(new Identifier(), "Copy");
            // The size argument grows with the waveform: 2 * 8 is the bytes of the two doubles in
            // each spike's waveform.
            copy.ToData(spikes.ToArray(), 12 + 2 * 8);
            Assert.Equal(new[] { 3, 7 }, copy.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 5.0, 6.0 }, copy.Get(7).Single().Waveform);
            spikes.Clear();
            Assert.Equal(0, spikes.Count);
            // Each Add raises one Appended, whatever its form, and Clear raises Cleared.
            Assert.Equal(new[] { DataBufferBase.enState.Appended, DataBufferBase.enState.Appended, DataBufferBase.enState.Appended, DataBufferBase.enState.Cleared }, states.ToArray());

            var timestamps = new DataBufferTimestamp(new Identifier(), "TimeStamps");
            timestamps.Add(new Dictionary<int, TimeStampData> { [1] = new TimeStampData(new UnitInfo(1, 10, "Unit 1"), new List<long> { 5, 9 }) });
            // Adding to unit 1 appends 20 after 5 and 9; unit 2 is created with its own label.
            timestamps.Add(new UnitInfo(1, 10, "Unit 1"), new List<long> { 20 });
            timestamps.Add(new UnitInfo(2, 11, "Unit 2"), new List<long> { 7 });
            Assert.Equal(new[] { 5L, 9L, 20L }, timestamps.Get()[1].TimeStamps);
            Assert.Equal("Unit 2", timestamps.Get()[2].SourceInfo.Label);

            var selection = new List<string>();
            timestamps.EvtUnitSelectionSelect += id => selection.Add("select " + id);
            timestamps.EvtUnitSelectionSelectCollection += ids => selection.Add("select " + string.Join(",", ids));
            timestamps.EvtUnitSelectionDeselect += id => selection.Add("deselect " + id);
            timestamps.EvtUnitSelectionCleared += () => selection.Add("cleared");
            // Trace: selecting 1 twice raises one event. SelectUnits reports only the new ids 2
            // and 3. Deselecting 2 twice raises one event. That leaves 1 and 3, and Clear raises
            // cleared.
            timestamps.SelectUnit(1);
            timestamps.SelectUnit(1);
            timestamps.SelectUnits(new List<int> { 1, 2, 3 });
            timestamps.DeselectUnit(2);
            timestamps.DeselectUnit(2);
            Assert.Equal(new[] { 1, 3 }, timestamps.SelectedUnits);
            timestamps.ClearUnitSelection();
            Assert.Equal(new[] { "select 1", "select 2,3", "deselect 2", "cleared" }, selection);
        }
    }
}
