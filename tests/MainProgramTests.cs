using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.AnalysisTree;
using Branelor.CMOS.Base;
using Branelor.CMOS.SummaryTool;
using CMOS_MEA_Tools;
using RecordingStandIn;
using Xunit;
using Control = CMOS_MEA_Tools.Control;

namespace CMOSMEATools.Tests
{
    /// <summary>
    /// The main program's jobs (001) through Control, made and wired as MainForm does, on recordings of the stand-in.
    /// </summary>
    public class MainProgramTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "MainProgramTests_" + Guid.NewGuid().ToString("N"));
        private readonly List<Control> controls = new List<Control>();
        private readonly List<string> errors = new List<string>();

        public MainProgramTests()
        {
            // Control reads its settings from the user's application data; a stored file whose folders exist keeps
            // the settings dialog from opening.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            string settingsDir = Path.Combine(dir, "ZenraDex", "CMOS-MEA-Tools");
            Directory.CreateDirectory(settingsDir);
            new SettingsApp { DefaultRawDataFolder = dir, DefaultResultFolder = dir, DefaultExportFolder = dir }.Write(Path.Combine(settingsDir, "ApplicationSettings.xml"));
        }

        public void Dispose()
        {
            controls.ForEach(c => c.Finish());
            Directory.Delete(dir, true);
        }

        private Control NewControl()
        {
            var control = new Control();
            control.EvtError += (s, e) => errors.Add(e.Caption + ": " + e.ErrorMessage + " " + e.FullException);
            controls.Add(control);
            return control;
        }

        private string Record(string name)
        {
            string path = Path.Combine(dir, name);
            Recording.Write(path, new RecordingOptions { Duration = 1000000 });
            return path;
        }

        private static Task<CmosFileParser.FileInfo> Info(string path)
        {
            return new CmosFileParser().GetInfoFromFile(path);
        }

        private static List<Tuple<int, long>> Spikes(DataBufferSpike buffer)
        {
            return buffer.Get().Values.SelectMany(l => l).Select(s => Tuple.Create(s.SensorID, s.TimeStamp)).OrderBy(t => t).ToList();
        }

        [Fact]
        public async Task ProcessedFileSavedAndLoadedIntoANewControlGivesTheSameSpikes()
        {
            var control = NewControl();
            await control.OpenDataFile(await Info(Record("rec.cmcr")));
            // What Create Summary in the summary's view runs; a single file's run keeps the summary.
            await control.ProcessSummaryAsync(CancellationToken.None);
            var summary = Spikes(control.SummaryTool.OutSpikeData);
            Assert.NotEmpty(summary);
            // What clicks on the filter and the spike explorer in the summary's tool tree switch on.
            control.FilterTool.On = control.SpikeExplorerTool.On = true;
            var states = new List<Control.enState>();
            control.EvtTaskState += e => states.Add(e.State);
            await control.StartStopProcessFile();
            // The run keeps its state (and so its Stop button) until it ends.
            Assert.Equal(new[] { Control.enState.ProcessFile, Control.enState.Idle }, states.ToArray());
            var spikes = Spikes(control.SpikeExplorerTool.OutSpikeData);
            Assert.NotEmpty(spikes);

            string result = Path.Combine(dir, "rec." + FileExtensions.ToolResults);
            await control.SaveResults(result);
            // The result file links to the recording, which is still open.
            var info = await Info(result);
            Assert.True(info.HasRawData);
            var loaded = NewControl();
            await loaded.OpenDataFile(info);
            Assert.Empty(errors);
            Assert.True(loaded.FilterTool.On && loaded.SpikeExplorerTool.On);
            Assert.Equal(spikes, Spikes(loaded.SpikeExplorerTool.OutSpikeData));
            Assert.Equal(summary, Spikes(loaded.SummaryTool.OutSpikeData));

            // The open dialog in the mode for result files with spikes lists it.
            using (var dlg = new DlgOpenFile(new DlgOpenFile.OpenFileSettings { DisplayMode = DlgOpenFile.OpenFileSettings.enDisplayFiles.ResultFilesWithSpikes, InputPath = dir, ScanByExtension = false }))
            {
                Assert.NotEqual(IntPtr.Zero, dlg.Handle);
                var refresh = (Task)typeof(DlgOpenFile).GetMethod("RefreshFileList", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, null);
                while (!refresh.IsCompleted)
                    Application.DoEvents();
                var listed = (System.Collections.IEnumerable)typeof(DlgOpenFile).GetField("resultFileList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg);
                Assert.Single(listed.Cast<object>());
            }
        }

        [Fact]
        public async Task ResultLoadedInTheSameSessionKeepsTheNetworkExplorersUnitsFromTheSorter()
        {
            var control = NewControl();
            await control.OpenDataFile(await Info(Record("rec.cmcr")));
            // Clicks in the summary's tool tree: filter, sorter, and the network node twice, from the spike explorer to the sorter.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic;
            var tree = (AnalysisTree)typeof(SummaryView).GetProperty("InstrumentTree", flags).GetValue(control.SummaryTool.View);
            foreach (var tool in new[] { SummaryTool.enTool.Filter, SummaryTool.enTool.SpikeSorter, SummaryTool.enTool.NetworkExplorer, SummaryTool.enTool.NetworkExplorer })
            {
                var node = tree.Root.Map(n => n, false, false).First(n => n.ID == (int)tool);
                typeof(SummaryView).GetMethod("OnInstrumentTreeEvtNodeClicked", flags).Invoke(control.SummaryTool.View, new object[] { tree, new AnalysisTree.NodeClickedEventArgs(node, MouseButtons.Left) });
            }
            // The sorter reads the filter's settings on the thread of the filter's view and shows its progress on its own:
            // their windows are made on this thread, which pumps their messages while the program works, up to the close.
            Action<System.Windows.Forms.Control> make = null;
            make = view => { var window = view.Handle; foreach (System.Windows.Forms.Control child in view.Controls) make(child); };
            make(control.FilterTool.View);
            make(control.SpikeSorterTool.View);
            Action<Task> pump = run => { while (!run.Wait(10)) Application.DoEvents(); };
            try
            {
                pump(control.StartStopProcessFile());
                var units = control.NetworkExplorerTool.OutStaData.Keys.OrderBy(k => k).ToList();
                Assert.NotEmpty(units);

                string result = Path.Combine(dir, "rec." + FileExtensions.ToolResults);
                pump(control.SaveResults(result));
                pump(control.OpenDataFile(Info(result).Result));
                Assert.Empty(errors);
                Assert.True(control.NetworkExplorerTool.On && !control.SpikeExplorerTool.On);
                Assert.Equal(units, control.NetworkExplorerTool.OutStaData.Keys.OrderBy(k => k));
            }
            finally
            {
                pump(Task.Run(() => control.Finish()));
            }
        }

        [Fact]
        public async Task TemplateSavedAndLoadedAtStartRestoresTheFilterPipeline()
        {
            var control = NewControl();
            var settings = control.FilterTool.GetCompleteSettings();
            settings.Item2.Insert(0, "51D922F1-4B28-4F49-B5FF-12D2B8A369AA");
            settings.Item2.Insert(1, "24A41A1F-007F-4925-968A-285A65C75CCC");
            // The band-pass gets other values than its defaults: family, order, corner frequencies.
            var image = new BinaryWriter(new MemoryStream());
            image.Write(Marshal.StringToHGlobalAnsi("Bessel").ToInt64());
            image.Write(3);
            image.Write(300.0);
            image.Write(3000.0);
            settings.Item2.PipeData[0].ToObject(((MemoryStream)image.BaseStream).ToArray(), 1);
            control.FilterTool.SetCompleteSettings(settings.Item1, settings.Item2, settings.Item3);
            control.FilterTool.On = control.SpikeExplorerTool.On = control.SpikeSorterTool.On = control.NetworkExplorerTool.On = true;
            string template = Path.Combine(dir, "t." + FileExtensions.ToolsTemplate);
            await control.SaveTemplate(template);

            // Loaded with no file open, as right after the program's start.
            var loaded = NewControl();
            await loaded.LoadTemplate(template);
            Assert.Empty(errors);
            Assert.Equal(settings.Item2, loaded.FilterTool.GetCompleteSettings().Item2);
            // The tools the template switches on have usable panels.
            Assert.True(loaded.FilterTool.View.Enabled && loaded.SpikeExplorerTool.View.Enabled && loaded.SpikeSorterTool.View.Enabled && loaded.NetworkExplorerTool.View.Enabled);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task BatchOverTwoRecordingsWritesOneResultFilePerInput(bool spikeExplorer)
        {
            var control = NewControl();
            // Without the spike explorer only the summary is on, the program's default.
            control.FilterTool.On = control.SpikeExplorerTool.On = spikeExplorer;
            // What MainForm does before it shows the batch dialog, and what the dialog hands the organizer at Start.
            control.SetProcessingMode(enProcessingMode.Batch);
            var files = new[] { "a", "b" }.Select(name => new BatchAnalysis.FileInfo
            {
                InputPath = Record(name + ".cmcr"),
                OutputPath = Path.Combine(dir, "out", name + "-L." + FileExtensions.ToolResults),
                State = BatchAnalysis.enFileAnalysisState.Selected,
            }).ToDictionary(f => f.InputPath);
            control.BatchAnalysisOrganizer.SetFileInfo(files);
            await control.ProcessBatchAsync();

            Assert.Empty(errors);
            foreach (var file in files.Values)
            {
                Assert.Equal(BatchAnalysis.enFileAnalysisState.Complete, file.State);
                var info = await Info(file.OutputPath);
                Assert.Equal(spikeExplorer, info.HasSpikes);
                // The summary written holds the recording's spikes.
                var loaded = NewControl();
                await loaded.OpenDataFile(info);
                Assert.NotEmpty(Spikes(loaded.SummaryTool.OutSpikeData));
            }
        }

        [Fact]
        public async Task SegmentWiseRunAdvancesTheTotalProgressPerSegment()
        {
            var reader = new Branelor.CMOS.FileIO.Reader();
            await Task.Run(() => reader.OpenFile(Record("rec.cmcr"), true));
            var totals = new List<int>();
            // What the configurator builds for a whole-range run with the progress from 0 to 100, in 4 segments.
            var analysis = new SegmentWiseAnalysisSettings
            {
                RawDataReader = reader, From = 0, To = 1000000, Interval = 250000,
                TotalProgressStartPercentage = 0, TotalProgressStopPercentage = 100,
                TotalProgressHandler = new Progress<int>(p => { lock (totals) totals.Add(p); }),
            };
            await analysis.CreateRunner().RunAsync();
            reader.CloseFile();
            // Progress<T> reports on the thread pool.
            for (int i = 0; i < 500 && totals.Count < 4; i++)
                await Task.Delay(10);
            lock (totals)
                Assert.Equal(new[] { 0, 25, 50, 75 }, totals.OrderBy(p => p));
        }

        [Fact]
        public async Task OpeningAFileThatIsNoRecordingReportsTheError()
        {
            var control = NewControl();
            string path = Path.Combine(dir, "text.cmcr");
            File.WriteAllText(path, "no recording");
            Assert.Null(await Info(path));
            await control.OpenDataFile(new CmosFileParser.FileInfo { FullPath = path, FileName = "text.cmcr" });
            Assert.StartsWith("Error opening file", Assert.Single(errors));
            Assert.False(control.DataReader.IsFileOpen);
        }
    }
}
