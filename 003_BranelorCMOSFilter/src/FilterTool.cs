/*
 * Pipeline tool that runs an ordered list of filter items over every entity of a sensor buffer,
 * changing the data in place. The FilterView raises commands to start or cancel a run, export the
 * pipeline, or import one chosen in a file dialog. Starting a run asks the predecessor for data,
 * and the base class then drives Process. Settings, the pipe model and the library model are
 * created once and shared with the view and with the HDF5 reader and writer, so loading and
 * copying fill these objects instead of replacing them.
 */
using Branelor.CMOS.Base;
using Branelor.CMOS.FileIO;
using Branelor.Hdf5.FileIO;
using Branelor.Tools;
using System;
using System.Threading;
using System.Windows.Forms;

namespace Branelor.CMOS.Filter
{
    public class FilterTool : CMosToolBase
    {
        /// <summary>
        /// TypeID identifies this tool in stored files; LoadH5 rejects any group whose Identifier
        /// carries a different one.
        /// </summary>
        public static string Type = "FilterTool";
        public static Guid TypeID = new Guid("2F8C246F-9BAB-4193-B09E-03AEFE17EDE0");

        public FilterView View { get; private set; }
        public SettingsFilterTool Settings { get; private set; }
        /// <summary>
        /// Must be assigned before Process runs while the tool is on, because the filters modify
        /// its entities directly.
        /// </summary>
        public DataBufferSensor<double> InOutSensorData { private get; set; }

        private readonly PipeModel pipeModel;
        private LibModel libModel;

        public override bool On
        {
            get
            {
                return Settings.On;
            }

            set
            {
                Settings.On = value;
                View.Enabled = value;
                // Switching on resets the state to Idle. Switching off leaves the state as it is
                // and only disables the view.
                if (On) SetState(enState.Idle);
            }
        }

        /// <summary>
        /// A new source is created on each start, so a Cancel from an earlier run cannot cancel the
        /// next one.
        /// </summary>
        CancellationTokenSource processCancellationSource = new CancellationTokenSource();

        public FilterTool(string name) : base(new Identifier(Type, TypeID, name, Guid.NewGuid()))
        {
            // Settings and View are created before On is assigned, because the On setter writes to
            // both.
            Settings = new SettingsFilterTool("SettingsFilterTool");
            libModel = new LibModel();
            pipeModel = new PipeModel(libModel);
            View = new FilterView(pipeModel, libModel);
            View.EvtControl += OnViewEvtControl;
            // A new tool starts switched off, with its view disabled.
            On = false;
        }

        protected override void OnModeChanged(enProcessingMode newMode)
        {
            View.SetMode(newMode);
        }

        protected override void OnRawDataAvailable(bool available)
        {
            View.SetRawDataAvailable(RawDataAvailable);
        }

        public override void HandleOpenFile()
        {
        }

        protected override void OnSetState()
        {
            switch (State)
            {
                case enState.Idle:
                    View.SetState(FilterView.enState.Idle);
                    break;

                case enState.Busy:
                    View.SetState(FilterView.enState.ProcessData);
                    break;

                // Disabled and BusyPredecessor both grey out the view; any state not listed leaves
                // the view unchanged.
                case enState.Disabled:
                case enState.BusyPredecessor:
                    View.SetState(FilterView.enState.Disabled);
                    break;
            }
        }

        protected override void Process(CancellationToken cancellationToken, IProgress<int> progress)
        {
            int progMax;

            if (On)
            {
                int i = 0;
                progMax = pipeModel.PipeData.Count;

                progress?.Report(0);

                if (pipeModel.PipeData.Count > 0)
                {
                    foreach (var filterItem in pipeModel.PipeData)
                    {
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break;
                        }

                        // j copies the loop counter so that each callback keeps its own filter
                        // index.
                        int j = i;

                        // Each filter reports 0 to 100, which is scaled into that filter's share
                        // of the overall range. With 4 filters, filter index 2 reporting 50 gives
                        // (50 + 200) / 4 = 62 after integer division.
                        Progress<int> subProgress = new Progress<int>((int p) =>
                        {
                            progress?.Report((p + j * 100) / progMax);
                        });

                        // Every entity passes through one filter before the next filter starts, so
                        // the filters apply in pipeline order.
                        foreach (var key in InOutSensorData.Entities.Keys)
                        {
                            filterItem.Apply(InOutSensorData.Entities[key], subProgress);
                        }
                        i++;
                    }
                }
                else
                {
                    // An empty pipeline reports completion immediately.
                    progress?.Report(100);
                }

                // Reached after a full run or after a cancellation, but not when the tool is off.
                InOutSensorData.NotifyFinished();
            }
        }

        /// <summary>
        /// Writes nothing while the tool is off; the template save below writes in either case.
        /// </summary>
        public void SaveH5(Writer writer)
        {
            if (On)
            {
                var io = new FilterToolHdf5IO.DataIO
                {
                    SettingsFilterTool = Settings,
                    PipeModel = pipeModel
                };
                // The live Settings and pipeModel objects are handed to the writer, not copies.
                SaveH5(writer, io, ID);
            }
        }

        public void SaveTemplateH5(Writer writer)
        {
            var io = new FilterToolHdf5IO.DataIO
            {
                SettingsFilterTool = Settings,
                PipeModel = pipeModel
            };
            SaveH5(writer, io, ID);
        }

        public static void SaveH5(Writer writer, FilterToolHdf5IO.DataIO dataIO, Identifier id)
        {
            var filterToolIO = new FilterToolHdf5IO(id, dataIO);
            filterToolIO.Export(writer);
        }

        public ResultTuple LoadH5(Hdf5Group group)
        {
            var id = new Identifier();
            id.Read(group);

            // Import fills the existing Settings and pipeModel through the DataIO, so the view
            // sees the loaded pipeline.
            if (id.TypeID == TypeID)
            {
                var io = new FilterToolHdf5IO.DataIO
                {
                    SettingsFilterTool = Settings,
                    PipeModel = pipeModel
                };
                var toolIO = new FilterToolHdf5IO(id, io);
                toolIO.Import(group);

                if (io.HasError) { return ResultTuple.CreateFailTuple("FilterTool: " + Environment.NewLine + io.ErrorMessage); }


                return ResultTuple.CreateOkTuple();
            }

            return ResultTuple.CreateFailTuple("FilterTool: Error loading data from file.");
        }

        private void OnViewEvtControl(FilterView.ControlEventArgs obj)
        {
            if (obj.Command == FilterView.enCommand.StartProcess)
            {
                processCancellationSource = new CancellationTokenSource();
                // The new source is passed along with the request; StopProcess cancels this same
                // source.
                NotifyPredecessorDataRequired(processCancellationSource);
            }

            else if (obj.Command == FilterView.enCommand.StopProcess)
            {
                processCancellationSource.Cancel();
            }
            else if (obj.Command == FilterView.enCommand.ExportPipeline)
            {
                NotifyExport(SettingsToolBase.enExportFormat.ToolsExport);
            }
            else if (obj.Command == FilterView.enCommand.ImportPipeline)
            {
                var openDlg = new OpenFileDialog
                {
                    Filter = "Tools Import (*." + FileExtensions.ToolsExport + ")| *." + FileExtensions.ToolsExport
                };
                if (openDlg.ShowDialog() == DialogResult.OK)
                {
                    // The handler receives the live settings and pipeline, so reading the file
                    // into them updates this tool directly.
                    EvtImport?.Invoke(this, new ImportEventArgs(openDlg.FileName, Settings, pipeModel));
                }
            }
        }

        public event EventHandler<ImportEventArgs> EvtImport;
        public class ImportEventArgs : EventArgs
        {
            public ImportEventArgs(string fileName, SettingsFilterTool settingsFilterTool, PipeModel pipeModel)
            {
                FileName = fileName;
                Settings = settingsFilterTool;
                PipeModel = pipeModel;
            }
            public string FileName { get; set; }
            public SettingsFilterTool Settings { get; set; }
            public PipeModel PipeModel { get; set; }
        }

        /// <summary>
        /// Switches to the view's thread first. Settings and pipeline are then copied into the
        /// existing objects, so references held by the view and IO stay valid. Only the library
        /// model is replaced by reference, and the view is rebound to it.
        /// </summary>
        public void SetCompleteSettings(SettingsFilterTool settings, PipeModel pipeModel, LibModel libModel)
        {
            if (View.InvokeRequired)
            {
                View.Invoke(new DelegateSetCompleteSettings(SetCompleteSettings), new object[] { settings, pipeModel, libModel });
                return;
            }
            Settings.Copy(settings);
            this.pipeModel.DeepCopy(pipeModel);
            this.libModel = libModel;
            View.SetSettings(this.pipeModel, this.libModel);
        }

        public void ClearBuffer()
        {
            foreach (var filterItem in pipeModel.PipeData)
            {
                filterItem.InitializeFilterAlgorithm();
            }
        }

        /// <summary>
        /// Returns independent copies of the settings and pipeline but the same LibModel instance.
        /// SetCompleteSettings on another tool accepts this triple to clone the configuration.
        /// </summary>
        public Tuple<SettingsFilterTool, PipeModel, LibModel> GetCompleteSettings()
        {
            var settings = new SettingsFilterTool(Settings.ID.Instance);
            settings.Copy(Settings);
            var pipe = new PipeModel(libModel);
            pipe.DeepCopy(pipeModel);
            return new Tuple<SettingsFilterTool, PipeModel, LibModel>(settings, pipe, libModel);
        }

        private delegate void DelegateSetCompleteSettings(SettingsFilterTool settings, PipeModel pipeModel, LibModel libModel);
    }
}
