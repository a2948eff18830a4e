/*
 * Coordinates one raw-data reader and six analysis tools (summary, raw data explorer, filter,
 * spike explorer, spike sorter and network explorer), and is what the user interface drives. The
 * constructor loads the application settings, creates the reader and the tools, subscribes to
 * their events and wires each tool's inputs to the reader's outputs. Opening a file clears old
 * results, restores any tool state saved in the file, switches tools on or off, and for raw data
 * files runs the selected segment at once. Segment, file, batch, summary and STA re-analysis runs
 * each build an AnalysisConfigurator and an analysis runner. During a run, currentState and the
 * shared cancellation source decide whether a second request stops the run and whether tool state
 * events are ignored. Saving and exporting write HDF5 or CSV output, and saving into the open raw
 * file closes the file first and reopens it afterwards.
 */
using Branelor.CMOS.Base;
using Branelor.CMOS.FileIO;
using Branelor.CMOS.Filter;
using Branelor.CMOS.NetworkExplorer;
using Branelor.CMOS.SpikeExplorer;
using Branelor.CMOS.SpikeSorter;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SummaryTool;
using Branelor.Hdf5.FileIO;
using Reader = Branelor.CMOS.FileIO.Reader;
using Branelor.Tools;
using Branelor.CMOS.RawDataExplorer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.CMOS.Tools;

namespace CMOS_MEA_Tools
{
  /// <summary>
  /// Holds the reader and every tool for its whole lifetime. The user interface learns of changes
  /// through the events below, and acts through the public and internal methods.
  /// </summary>
  public class Control
  {
    /// <summary>
    /// Raised by SetTaskState each time currentState changes. ToolBusy is reported when a single
    /// tool works outside a program-driven run.
    /// </summary>
    public event Action<StateEventArgs> EvtTaskState;
    /// <summary>
    /// Raised by SetProcessingMode after every tool in the list has been given the new mode.
    /// </summary>
    public event Action<ModeEventArgs> EvtProcessingMode;
    /// <summary>
    /// Carries the results of CanProcessSegment and CanProcessFile. It is raised after a file is
    /// opened, after the tool tree selection changes and after a template is loaded, so buttons can
    /// follow the tools' On flags.
    /// </summary>
    public event Action<PossibleActionEventArgs> EvtPossibleActions;
    /// <summary>
    /// Raised by the reader's file-state handler with the reader's file name, and again at the end
    /// of OpenDataFile with a composed text of raw and result file names.
    /// </summary>
    public event EventHandler<RawDataFileStateEventArgs> EvtRawDataFileState;
    /// <summary>
    /// NotifyError funnels errors here with a caption, a short message and full exception text. In
    /// the shown code, only a failed file open in batch runs uses a message box instead.
    /// </summary>
    public event EventHandler<ErrorEventArgs> EvtError;

    /// <summary>
    /// Only Idle lets StartStopProcessSegment and StartStopProcessFile start a run. ProcessSegment
    /// and ProcessFile make the same calls cancel instead. ProcessSegment, ProcessFile,
    /// ProcessBatch and CreateSummary also make OnToolEvtState ignore tool state events.
    /// </summary>
    public enum enState {Idle, ToolBusy, ProcessFile, ProcessSegment, ProcessBatch, PrepareBatch, CreateSummary, LoadFile, SaveFile};

    /// <summary>
    /// Created once in the constructor and reused for every file, including each file of a batch.
    /// Its sensor and event outputs are the inputs wired into the tools.
    /// </summary>
    public Reader DataReader { get; }
    /// <summary>
    /// Filled from ApplicationSettingsFile, or through the settings dialog. Its folders seed the
    /// batch organizer and both open-file dialog settings.
    /// </summary>
    public SettingsApp SettingsApp { get; private set; }

    /// <summary>
    /// Seeded from SettingsApp in the constructor. UpdateAppSettings refreshes its recursion flag
    /// and input path after the settings dialog returns OK.
    /// </summary>
    public DlgOpenFile.OpenFileSettings SettingsOpenRawDataFiles { get; set; }
    /// <summary>
    /// Like the raw data settings, but lists all result files and starts in the default result
    /// folder.
    /// </summary>
    public DlgOpenFile.OpenFileSettings SettingsOpenResultFiles { get; set; }

    public SummaryTool SummaryTool { get; }
    public RawDataExplorerTool RawDataExplorerTool { get; }
    public FilterTool FilterTool { get; }
    public SpikeExplorerTool SpikeExplorerTool { get; }
    public NetworkExplorerTool NetworkExplorerTool { get; }
    public SpikeSorterTool SpikeSorterTool { get; }
    /// <summary>
    /// Supplies the selected files, their analysis states and their output paths to
    /// CanProcessBatch, ProcessBatchAsync and MakeBatchOutputFileName.
    /// </summary>
    public BatchAnalysis.Organizer BatchAnalysisOrganizer { get; }

    public string ApplicationSettingsPath
    {
      get
      {
        // The per-user roaming application data folder combined with a fixed subfolder. The
        // constructor creates it when it is missing.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZenraDex\\CMOS-MEA-Tools");
      }
    }

    /// <summary>
    /// The XML settings file inside ApplicationSettingsPath; it is read at start-up and written
    /// whenever the settings dialog or an export changes SettingsApp.
    /// </summary>
    public string ApplicationSettingsFile
    {
      get
      {
        return Path.Combine(ApplicationSettingsPath, "ApplicationSettings.xml");
      }
    }

    /// <summary>
    /// A GUID for the data source, which is not a tool. It is mapped to the DataSource slot so that
    /// filter progress and analysis runner progress can be shown there.
    /// </summary>
    private Guid dataSourceInstanceID = Guid.NewGuid();
    /// <summary>
    /// Filled in the constructor with the six tools in creation order. EnableTools,
    /// RawDataAvailable, SetProcessingMode and the file-open handler walk it in that order.
    /// </summary>
    private List<CMosToolBase> tools = new List<CMosToolBase>();
    /// <summary>
    /// Maps tool instance IDs, plus dataSourceInstanceID, to summary view slots. The summary tool
    /// itself has no entry, so SetToolProgress ignores its progress. OnToolEvtState indexes the map
    /// directly for any tool that passes its filters.
    /// </summary>
    private Dictionary<Guid, SummaryTool.enTool> toolIDToInstrument = new Dictionary<Guid, SummaryTool.enTool>();
    /// <summary>
    /// After SetAnalysisInterval it holds exactly one interval, under key 1. IsAnalysisComplete is
    /// checked against it to choose Finished over Idle.
    /// </summary>
    private AnalysisInfo analysisToDo = new AnalysisInfo();
    /// <summary>
    /// Volatile so that each read sees the latest write. It is set on the caller's thread and read
    /// by tool event handlers and by code inside runs.
    /// </summary>
    private volatile enState currentState;
    /// <summary>
    /// Direct means tools explore a segment live, FromResult is used for result files, summaries
    /// and whole-file runs, and Batch disables CanProcessSegment and CanProcessFile.
    /// SetProcessingMode copies it to every tool.
    /// </summary>
    private enProcessingMode processingMode;
    private readonly BatchAnalysis.Control batchAnalysisControl;
    /// <summary>
    /// One source shared by whichever run is current, so CancelProcessing stops that run. Each run
    /// start replaces it, and the spike sorter handler swaps in the sorter's own source.
    /// </summary>
    private CancellationTokenSource processCancellationTokenSource;

    /// <summary>
    /// True only while SaveResultsBase has closed the reader in order to write results into the
    /// open raw file. The close handler then keeps the tool results, and SaveResultsBase reopens
    /// the file.
    /// </summary>
    private bool overrideOpenFile;

    /// <summary>
    /// The file last passed to OpenDataFile, kept so SaveResultsBase can reopen the same file after
    /// writing results into it.
    /// </summary>
    private CmosFileParser.FileInfo fileInfo;

    /// <summary>
    /// The order matters. Settings come first because the reader, the organizer and the dialog
    /// settings read them. The network explorer is created after the spike explorer and sorter
    /// because it needs their IDs. SetDefaultToolConnections needs the reader and all tools to
    /// exist.
    /// </summary>
    public Control()
    {
      SettingsApp = new SettingsApp();
      // The folder must exist before SetAppSettings can write the settings file into it.
      if (!Directory.Exists(ApplicationSettingsPath))
      {
        Directory.CreateDirectory(ApplicationSettingsPath);
      }
      if (File.Exists(ApplicationSettingsFile))
      {
        // A file that reads but names a missing raw data or result folder opens the dialog. When
        // Read returns false, no dialog is shown and the new SettingsApp keeps its defaults.
        if (SettingsApp.Read(ApplicationSettingsFile) && (!Directory.Exists(SettingsApp.DefaultRawDataFolder) || !Directory.Exists(SettingsApp.DefaultResultFolder)))
        {
          // On the first start of a new version the paths in the app settings may not exist.
          SetAppSettings();
        }
      }
      else
      {
        // No settings file yet, so the dialog is shown. If it is cancelled, nothing is written and
        // the next start asks again.
        SetAppSettings();
      }
      
      DataReader = new Reader();
      // Copied once here. UpdateAppSettings repeats the copy whenever the settings dialog returns
      // OK.
      DataReader.Settings.CorrectSensorOffsets = SettingsApp.ReaderCorrectsSensorOffsets;
      // Opening and closing files through the reader reach the tools via
      // OnRawDataReaderEvtFileState.
      DataReader.EvtFileState += OnRawDataReaderEvtFileState;

      // Besides state and progress, the summary tool reports event selection, tool tree selection
      // and connection, commands and segment changes. These events drive most runs started from
      // the summary view.
      SummaryTool = new SummaryTool("Activity Summary");
      SummaryTool.EvtState += OnToolEvtState;
      SummaryTool.EvtProgress += OnToolEvtProgress;
      SummaryTool.EvtSelectedEventsChanged += OnSummaryToolSelectedEventsChanged;
      SummaryTool.EvtToolTreeSelectionChanged += OnSummaryToolEvtToolTreeSelectionChanged;
      SummaryTool.EvtToolTreeConnectionChanged += OnSummaryToolEvtToolTreeConnectionChanged;
      SummaryTool.EvtCommand += OnSummaryToolEvtCommand;
      SummaryTool.EvtSegmentChanged += OnSummaryToolEvtSegmentChanged;
      tools.Add(SummaryTool);

      RawDataExplorerTool = new RawDataExplorerTool("RawData Explorer");
      RawDataExplorerTool.EvtState += OnToolEvtState;
      RawDataExplorerTool.EvtPredecessorDataRequired += OnToolEvtPredecessorDataRequired;
      tools.Add(RawDataExplorerTool);
      // Each tool other than the summary tool is registered under its own slot, so progress and
      // state reports can find that slot.
      toolIDToInstrument.Add(RawDataExplorerTool.ID.InstanceID, SummaryTool.enTool.RawDataExplorer);

      FilterTool = new FilterTool("Filter Tool");
      FilterTool.EvtState += OnToolEvtState;
      FilterTool.EvtProgress += OnToolEvtProgress;     
      FilterTool.EvtPredecessorDataRequired += OnToolEvtPredecessorDataRequired;
      // Filter export saves the pipeline as a template file, and import loads one through
      // LoadTemplateFromFile.
      FilterTool.EvtExport += OnFilterToolEvtExport;
      FilterTool.EvtImport += OnFilterToolEvtImport;
      tools.Add(FilterTool);
      toolIDToInstrument.Add(FilterTool.ID.InstanceID, SummaryTool.enTool.Filter);

      SpikeExplorerTool = new SpikeExplorerTool("Spike Explorer");
      SpikeExplorerTool.EvtState += OnToolEvtState;
      SpikeExplorerTool.EvtProgress += OnToolEvtProgress;
      SpikeExplorerTool.EvtPredecessorDataRequired += OnToolEvtPredecessorDataRequired;
      SpikeExplorerTool.EvtExport += OnSpikeExplorerToolEvtExport;
      tools.Add(SpikeExplorerTool);
      toolIDToInstrument.Add(SpikeExplorerTool.ID.InstanceID, SummaryTool.enTool.SpikeExplorer);

      SpikeSorterTool = new SpikeSorterTool("Spike Sorter");
      SpikeSorterTool.EvtState += OnToolEvtState;
      SpikeSorterTool.EvtProgress += OnToolEvtProgress;
      SpikeSorterTool.EvtPredecessorDataRequired += OnToolEvtPredecessorDataRequired;
      // The handler rebuilds the sorter's data source from the filter view's current pipeline.
      SpikeSorterTool.EvtRequestUpdateDataSource += OnSpikeSorterRequestUpdateDataSource;
      SpikeSorterTool.EvtExport += OnSpikeSorterToolEvtExport;
      // Lets the sorter's own runs take over the shared cancellation source and the task state.
      SpikeSorterTool.EvtSortingInProgress += OnSpikeSorterUpdateInProgress;
      SpikeSorterTool.EvtError += OnSpikeSorterError;
      tools.Add(SpikeSorterTool);
      toolIDToInstrument.Add(SpikeSorterTool.ID.InstanceID, SummaryTool.enTool.SpikeSorter);

      NetworkExplorerTool = new NetworkExplorerTool("Network Explorer");
      // The network explorer may take time stamps from either the spike explorer or the sorter.
      // The TypeIDs of these two IDs are what SetToolStatesAfterOpen and the STA re-analysis
      // methods compare against.
      NetworkExplorerTool.Settings.NetworkExplorer.SelectableTimeStampSources = new List<Identifier>() { SpikeExplorerTool.ID, SpikeSorterTool.ID };
      NetworkExplorerTool.EvtState += OnToolEvtState;
      NetworkExplorerTool.EvtProgress += OnToolEvtProgress;
      NetworkExplorerTool.EvtPredecessorDataRequired += OnToolEvtPredecessorDataRequired;
      NetworkExplorerTool.EvtExport += OnNetworkExplorerToolEvtExport;
      NetworkExplorerTool.EvtReanalyzeTimeRange += OnNetworkExplorerReanalyze;
      tools.Add(NetworkExplorerTool);
      toolIDToInstrument.Add(NetworkExplorerTool.ID.InstanceID, SummaryTool.enTool.NetworkExplorer);

      // Filter progress and busy or idle states are mirrored onto this DataSource slot.
      toolIDToInstrument.Add(dataSourceInstanceID, SummaryTool.enTool.DataSource);

      // Starts every progress display at zero.
      ResetProgress();

      BatchAnalysisOrganizer = new BatchAnalysis.Organizer();
      BatchAnalysisOrganizer.Settings.InputPath = SettingsApp.DefaultRawDataFolder;
      BatchAnalysisOrganizer.Settings.OutputPath = SettingsApp.DefaultResultFolder;
      // The batch control wraps the organizer; runs switch its operating state between Disabled,
      // Running and Idle.
      batchAnalysisControl = new BatchAnalysis.Control(BatchAnalysisOrganizer);

      // Must follow the creation of all tools, because it reads outputs of the reader and of the
      // spike explorer.
      SetDefaultToolConnections();

      SettingsOpenRawDataFiles = new DlgOpenFile.OpenFileSettings();
      SettingsOpenRawDataFiles.SearchInputPathRecursively = SettingsApp.SearchInputPathRecursively;
      SettingsOpenRawDataFiles.DisplayMode = DlgOpenFile.OpenFileSettings.enDisplayFiles.RawDataFiles;
      SettingsOpenRawDataFiles.InputPath = SettingsApp.DefaultRawDataFolder;

      SettingsOpenResultFiles = new DlgOpenFile.OpenFileSettings();
      SettingsOpenResultFiles.SearchInputPathRecursively = SettingsApp.SearchInputPathRecursively;
      SettingsOpenResultFiles.DisplayMode = DlgOpenFile.OpenFileSettings.enDisplayFiles.AllResultFiles;
      SettingsOpenResultFiles.InputPath = SettingsApp.DefaultResultFolder;

      SummaryTool.ResetInstrumentStates();
    }

    /// <summary>
    /// Shows the modal settings dialog on the SettingsApp instance. It writes that instance to the
    /// settings file only on OK and returns whether OK was chosen.
    /// </summary>
    private bool SetAppSettings()
    {
      DlgSettingsApp dlgSettingsApp = new DlgSettingsApp(SettingsApp);
      dlgSettingsApp.ShowDialog();
      if (dlgSettingsApp.DialogResult == DialogResult.OK)
      {
        this.SettingsApp.Write(ApplicationSettingsFile);
      }
      return (dlgSettingsApp.DialogResult == DialogResult.OK);
    }

    /// <summary>
    /// Re-applies the reader's offset correction and both open-file dialog settings, but only after
    /// the dialog returns OK. On cancel, nothing changes here.
    /// </summary>
    public void UpdateAppSettings()
    {
      if (SetAppSettings())
      {
        DataReader.Settings.CorrectSensorOffsets = SettingsApp.ReaderCorrectsSensorOffsets;

        SettingsOpenRawDataFiles.SearchInputPathRecursively = SettingsApp.SearchInputPathRecursively;
        SettingsOpenRawDataFiles.InputPath = SettingsApp.DefaultRawDataFolder;

        SettingsOpenResultFiles.SearchInputPathRecursively = SettingsApp.SearchInputPathRecursively;
        SettingsOpenResultFiles.InputPath = SettingsApp.DefaultResultFolder;
      }
    }

    /// <summary>
    /// Called at shutdown. It finishes the spike sorter before closing the reader it reads from.
    /// </summary>
    public void Finish()
    {
      SpikeSorterTool.Finish();
      DataReader.CloseFile();
    }

    /// <summary>
    /// Reacts to the reader. On open, each tool in the list runs HandleOpenFile. On close, spike,
    /// network, sorter and summary results are cleared and all tool UIs are locked, unless
    /// overrideOpenFile marks a temporary close for saving. The filter and raw data explorer are
    /// not cleared here.
    /// </summary>
    void OnRawDataReaderEvtFileState(Reader.EvtFileStateEventArgs obj)
    {
      if (obj.Open)
      {
        foreach (CMosToolBase tool in tools)
        {
          tool.HandleOpenFile();
        }
      }
      else if (!overrideOpenFile)
      {
        SummaryTool.Clear();
        SpikeExplorerTool.Clear();
        NetworkExplorerTool.Clear();
        SpikeSorterTool.Clear();
        EnableTools(false);
      }
      // Forwards the reader's own file name. OpenDataFile raises the same event again later with
      // its composed name text.
      EvtRawDataFileState?.Invoke(this, new RawDataFileStateEventArgs(obj.FileName, obj.Open));
    }

    /// <summary>
    /// Every sensor input is the reader's single OutSensorData object, and the summary, raw data
    /// and spike explorers also take its event data. The sorter's spike input is the spike
    /// explorer's output. The network explorer's time stamp input is set elsewhere, by
    /// SetNetworkExplorerTimeStampData or SetToolStatesAfterOpen.
    /// </summary>
    private void SetDefaultToolConnections()
    {
      FilterTool.InOutSensorData = DataReader.OutSensorData;

      SummaryTool.InSensorData = DataReader.OutSensorData;
      SummaryTool.InEventData = DataReader.OutEventData;

      RawDataExplorerTool.InSensorData = DataReader.OutSensorData;
      RawDataExplorerTool.InEventData = DataReader.OutEventData;

      SpikeExplorerTool.InSensorData = DataReader.OutSensorData;
      SpikeExplorerTool.InEventData = DataReader.OutEventData;

      SpikeSorterTool.InSensorData = DataReader.OutSensorData;
      SpikeSorterTool.InSpikeData = SpikeExplorerTool.OutSpikeData;

      NetworkExplorerTool.InSensorData = DataReader.OutSensorData;
    }

    /// <summary>
    /// Locks or unlocks the UI of all six tools, the summary tool included.
    /// </summary>
    public void EnableTools(bool enable)
    {
      foreach (CMosToolBase tool in tools)
      {
        tool.EnableUI(enable);
      }
    }

    /// <summary>
    /// Tells every tool whether raw sensor data can be read, which is false for a result file
    /// without a raw data link.
    /// </summary>
    public void RawDataAvailable(bool available)
    {
      foreach (CMosToolBase tool in tools)
      {
        tool.RawDataAvailable = available;
      }
    }

    /// <summary>
    /// Closes the current file and opens the same path again, with the same second argument
    /// OpenDataFile uses. The close goes through OnRawDataReaderEvtFileState and clears results
    /// unless overrideOpenFile is set.
    /// </summary>
    public async Task ReopenFile()
    {
      if (DataReader.IsFileOpen)
      {
        string currentFileName = DataReader.RawDataFile;
        DataReader.CloseFile();
        await DataReader.OpenFile(currentFileName, true);
      }
    }

    /// <summary>
    /// Keeps the task state at LoadFile until the end, so SetNetworkExplorerTimeStampData does not
    /// clear results that are being loaded. Tool UIs stay locked until EnableTools(true) near the
    /// end. An exception from the reader's open is reported, and the method then returns after
    /// closing the reader.
    /// </summary>
    public async Task OpenDataFile(CmosFileParser.FileInfo fileInfo)
    {
      this.fileInfo = fileInfo;
      SetTaskState(enState.LoadFile);
      EnableTools(false);

      // Delete any data in the buffers.
      SummaryTool.OutSpikeData.Clear();
      SpikeExplorerTool.Clear();
      NetworkExplorerTool.Clear();
      SpikeSorterTool.Clear();

      string fileName = fileInfo.FullPath;

      bool isFileOpen = false;
      try
      {
        // The second argument is true here, as in every OpenFile call in this class.
        isFileOpen = await DataReader.OpenFile(fileName, true);
      }
      catch (Exception ex)
      {
        // Shows the innermost exception's message, while the full text goes to the error details.
        string innerTxt = UnrollExceptionMessage(ex);
        NotifyError("Error opening file", "Error opening file " + fileName + Environment.NewLine + Environment.NewLine + innerTxt, ex.ToString());
        SetTaskState(enState.Idle);
        DataReader.CloseFile();
        return;
      }

      // Set even when the open returned false. This wrapper carries no filter pipeline;
      // UpdateSpikeSorterDataSource later replaces it with one that does.
      SpikeSorterTool.DataSource = new ReaderWrapper(DataReader, null, null);

      if (isFileOpen)
      {
        try
        {
          // A result file's tools load with the network explorer unconnected, so that the sorter's load does not clear its
          // STAs; SetToolStatesAfterOpen connects it to its saved source afterwards.
          if (fileInfo.FileType == CmosFileParser.FileInfo.enFileType.ResultFile)
          {
            NetworkExplorerTool.InTimeStampData = null;
          }
          // Errors from individual tools are gathered into one message, and the open goes on to
          // set tool states with whatever loaded.
          ResultTuple loadToolResult = LoadToolsFromH5File();
          if (!loadToolResult.IsOK())
          {
            NotifyError("Error opening file", "The following error(s) occurred while opening file " + fileName + Environment.NewLine + Environment.NewLine + loadToolResult.Message, "");
          }
          SetToolStatesAfterOpen(fileInfo);
          
          // Runs only when the acquisition holds sensor data. Only raw data files then process the
          // current segment straight away; result files show their loaded results.
          if (DataReader.FileMeta.Acquisition.SensorData.Keys.Count > 0)
          {
            // Process initial segment.
            if (fileInfo.FileType == CmosFileParser.FileInfo.enFileType.RawDataFile)
            {
              processCancellationTokenSource = new CancellationTokenSource();
              await ProcessSegmentAsync(processCancellationTokenSource.Token); // There seem to be some access conflicts with sensor data not ready due to some tasks in background delaying execution of segment processing chain.
              processCancellationTokenSource?.Dispose();
            }

            EvtPossibleActions?.Invoke(new PossibleActionEventArgs(CanProcessSegment(), CanProcessFile()));
          }
        }
        catch (Exception ex)
        {
          string innerTxt = UnrollExceptionMessage(ex);
          NotifyError("Error opening file", "Error opening file " + fileName + Environment.NewLine + Environment.NewLine + innerTxt, ex.ToString());
        }

        // Raw data files are explored live (Direct), while result files show stored results
        // (FromResult).
        SetProcessingMode(fileInfo.FileType == CmosFileParser.FileInfo.enFileType.RawDataFile ? enProcessingMode.Direct : enProcessingMode.FromResult);
      }

      // Example: for an opened result file with a raw data link, the text becomes the link
      // location, three spaces and the result file name, with linkedToRawData true. For a result
      // file without raw data it is three spaces and the name, with linkedToRawData false. For a
      // raw data file it is the file path alone.
      bool linkedToRawData = isFileOpen && (fileInfo.FileType == CmosFileParser.FileInfo.enFileType.RawDataFile || fileInfo.HasRawData);
      string rawDataFile = fileInfo.FileType == CmosFileParser.FileInfo.enFileType.RawDataFile ? fileName : fileInfo.RawDataLinkLocation;
      string rawDataFileInfo = "";
      rawDataFileInfo += linkedToRawData ? rawDataFile : "";
      rawDataFileInfo += fileInfo.FileType == CmosFileParser.FileInfo.enFileType.ResultFile ? "   " + fileName : "";
      RawDataAvailable(linkedToRawData);
      // Tools are unlocked and the task returns to Idle only now, so the LoadFile state covered
      // the whole load and the initial segment run.
      EnableTools(true);
      SetTaskState(enState.Idle);

      EvtRawDataFileState?.Invoke(this, new RawDataFileStateEventArgs(rawDataFileInfo, linkedToRawData));
    }

    /// <summary>
    /// Closing raises the reader's file-state event, which clears the tool results and locks the
    /// UIs.
    /// </summary>
    public void CloseDataFile()
    {
      if (DataReader.IsFileOpen)
      {
        DataReader.CloseFile();
      }
    }

    /// <summary>
    /// Each custom-data group in the file's metadata starts with an Identifier whose TypeID picks
    /// the tool that loads it. Groups with any other TypeID are skipped, the raw data explorer's
    /// among them. Returns a failure tuple whose message lists every failed tool, or an OK tuple.
    /// </summary>
    private ResultTuple LoadToolsFromH5File()
    {
      bool hasAnyError = false;
      string errorMessage = "";

      // All tool load errors are collected so that one failing tool does not stop the remaining
      // tools from loading.
      string UpdateErrorState(ResultTuple resultTuple)
      {
        if (!resultTuple.IsOK())
        {
          hasAnyError = true;
          // Each failure adds its message and a line break, so two failing tools give two lines.
          // The local function returns the same string it updates.
          errorMessage += resultTuple.Message + Environment.NewLine;
        }
        return errorMessage;
      };

      // Groups are handled in the order the metadata dictionary yields them.
      foreach (Hdf5Group toolGroup in DataReader.FileMeta.CustomData.Values)
      {
        Identifier toolId = new Identifier();
        toolId.Read(toolGroup);
        if (toolId.TypeID == SpikeExplorerTool.TypeID)
        {
          ResultTuple resultTuple = SpikeExplorerTool.LoadH5(toolGroup);
          errorMessage = UpdateErrorState(resultTuple);
        }
        else if (toolId.TypeID == NetworkExplorerTool.TypeID)
        {
          ResultTuple resultTuple = NetworkExplorerTool.LoadH5(toolGroup);
          errorMessage = UpdateErrorState(resultTuple);
        }
        else if (toolId.TypeID == SummaryTool.TypeID)
        {
          ResultTuple resultTuple = SummaryTool.LoadH5(toolGroup);
          errorMessage = UpdateErrorState(resultTuple);
        }
        else if (toolId.TypeID == FilterTool.TypeID)
        {
          ResultTuple resultTuple = FilterTool.LoadH5(toolGroup);
          errorMessage = UpdateErrorState(resultTuple);
        }
        else if (toolId.TypeID == SpikeSorterTool.TypeID)
        {
          ResultTuple resultTuple = SpikeSorterTool.LoadH5(toolGroup);
          errorMessage = UpdateErrorState(resultTuple);
        }
      }

      if (hasAnyError)
      {
        return ResultTuple.CreateFailTuple(errorMessage);
      }
      return ResultTuple.CreateOkTuple();
    }

    /// <summary>
    /// Marks the data source Idle, turns the summary tool on, and turns the raw data explorer on
    /// only for raw data files. For result files, the filter, spike explorer, sorter and network
    /// explorer follow what the file contains. For raw data files, the On flags of those four are
    /// left as they were.
    /// </summary>
    private void SetToolStatesAfterOpen(CmosFileParser.FileInfo fileInfo)
    {
      SummaryTool.SetInstrumentState(SummaryTool.enTool.DataSource, SummaryTool.enInstrumentStates.Idle);

      bool isRawDataFile = (fileInfo.FileType == CmosFileParser.FileInfo.enFileType.RawDataFile);

      SummaryTool.On = true;
      RawDataExplorerTool.On = isRawDataFile;
      SummaryTool.SetInstrumentState(SummaryTool.enTool.RawDataExplorer, GetInstrumentState(isRawDataFile));

      if (!isRawDataFile)
      {
        SummaryTool.SetInstrumentState(SummaryTool.enTool.Filter, GetInstrumentState(fileInfo.HasFilter));
        FilterTool.On = fileInfo.HasFilter;

        SummaryTool.SetInstrumentState(SummaryTool.enTool.SpikeExplorer, GetInstrumentState(fileInfo.HasSpikes));
        SpikeExplorerTool.On = fileInfo.HasSpikes;

        SummaryTool.SetInstrumentState(SummaryTool.enTool.SpikeSorter, GetInstrumentState(fileInfo.HasUnits));
        SpikeSorterTool.On = fileInfo.HasUnits;

        SummaryTool.SetInstrumentState(SummaryTool.enTool.NetworkExplorer, GetInstrumentState(fileInfo.HasSTAs));

        // The saved time stamp source, restored by LoadToolsFromH5File, decides the connection. It
        // is made before the network explorer is switched on, so the sorter's earlier load could
        // not clear its STAs.
        if (NetworkExplorerTool.Settings.NetworkExplorer.InTimeStampDataSource.TypeID == SpikeExplorerTool.TypeID)
        {
          NetworkExplorerTool.InTimeStampData = SpikeExplorerTool.OutTimeStampData;
          SummaryTool.View.SetNetworkExplorerState(SummaryView.enNetworkExplorerState.ConnectedToSpikeExplorer);
        }
        else if (NetworkExplorerTool.Settings.NetworkExplorer.InTimeStampDataSource.TypeID == SpikeSorterTool.TypeID)
        {
          NetworkExplorerTool.InTimeStampData = SpikeSorterTool.OutTimeStampData;
          SummaryTool.View.SetNetworkExplorerState(SummaryView.enNetworkExplorerState.ConnectedToSorter);
        }
        else
        {
          // Any other saved source leaves the time stamp input as OpenDataFile set it and shows
          // the network explorer as disabled.
          SummaryTool.View.SetNetworkExplorerState(SummaryView.enNetworkExplorerState.Disabled);
        }
        NetworkExplorerTool.On = fileInfo.HasSTAs;
      }
    }

    /// <summary>
    /// Copies the current On flags into the summary view, Idle for tools that are on and Disabled
    /// for tools that are off. The raw data explorer slot is left alone. Used after a batch file is
    /// opened and after a template is loaded.
    /// </summary>
    private void SetSummaryViewToolsOnOffState()
    {
      SummaryTool.SetInstrumentState(SummaryTool.enTool.DataSource, SummaryTool.enInstrumentStates.Idle);
      
      SummaryTool.SetInstrumentState(SummaryTool.enTool.Filter, GetInstrumentState(FilterTool.On));
      SummaryTool.SetInstrumentState(SummaryTool.enTool.SpikeExplorer, GetInstrumentState(SpikeExplorerTool.On));
      SummaryTool.SetInstrumentState(SummaryTool.enTool.NetworkExplorer, GetInstrumentState(NetworkExplorerTool.On));
      SummaryTool.SetInstrumentState(SummaryTool.enTool.SpikeSorter, GetInstrumentState(SpikeSorterTool.On));
    }

    /// <summary>
    /// Idle for a present tool and Disabled otherwise; Finished is chosen elsewhere.
    /// </summary>
    private SummaryTool.enInstrumentStates GetInstrumentState(bool isPresent)
    {
      return isPresent ? SummaryTool.enInstrumentStates.Idle : SummaryTool.enInstrumentStates.Disabled;
    }

    /// <summary>
    /// When the sorter is on with pending unit changes, the user must apply them first. Cancelling
    /// aborts the save and restores the UI and Idle state.
    /// </summary>
    public async Task SaveResults(string fileName)
    {
      SetTaskState(enState.SaveFile);
      EnableTools(false);

      if (SpikeSorterTool.On)
      {
        if (!await CheckForSpikeSorterConsistency())
        {
          EnableTools(true);
          SetTaskState(enState.Idle);
          return;
        }
      }

      await SaveResultsAsync(fileName);

      EnableTools(true);
      SetTaskState(enState.Idle);
    }

    /// <summary>
    /// Runs the save on the thread pool. The wait cursor is set and reset on the caller's thread
    /// around it.
    /// </summary>
    private async Task SaveResultsAsync(string fileName)
    {
      Cursor.Current = Cursors.WaitCursor;
      await Task.Run(async () => await SaveResultsBase(fileName));
      Cursor.Current = Cursors.Default;
    }

    /// <summary>
    /// Returns a writer delegate that stores summary, filter, spike explorer, network explorer and
    /// sorter in that order, then the raw data link. The sorter's save is awaited inside the
    /// delegate.
    /// </summary>
    private ControlHdf5IO.H5ContentWriterAsync CreateFullResultsWriter(string rawDataFile)
    {
      return async writer =>
        {
          SummaryTool.SaveH5(writer);
          FilterTool.SaveH5(writer);
          SpikeExplorerTool.SaveH5(writer);
          NetworkExplorerTool.SaveH5(writer);
          await SpikeSorterTool.SaveH5Async(writer);
          WriteRawDataLinkToResultsFile(writer, rawDataFile);
        };
    }

    /// <summary>
    /// Used for interactive saves and once per file in batch runs. Errors are reported through
    /// NotifyError rather than thrown.
    /// </summary>
    private async Task SaveResultsBase(string fileName)
    {
      try
      {
        // Taken before any close below, while the reader still has the file open.
        string rawDataLinkLocation = DataReader.GetRawDataLinkLocation();

        // The lab book is copied so the reader's metadata stays unchanged. SourceFileID is filled
        // only when empty, so results saved from a result file keep that file's original source
        // ID.
        LabBook updatedLabBook = new LabBook();
        updatedLabBook.Copy(DataReader.FileMeta.LabBook);
        if (updatedLabBook.SourceFileID.Equals(Guid.Empty))
        {
          updatedLabBook.SourceFileID = DataReader.FileMeta.FileID.InstanceID;
        }

        // If results are written to the raw data file, make sure the file is closed before writing anything.
        if (DataReader.RawDataFile == fileName)
        {
          // Set before closing so the close handler keeps the results that are about to be
          // written.
          overrideOpenFile = true;
          DataReader.CloseFile();
        }

        ExtendedResultTuple res = await ControlHdf5IO.SaveResultsToFileAsync(fileName, updatedLabBook, CreateFullResultsWriter(rawDataLinkLocation));

        if (!res.IsOK())
        {
          NotifyError("Error writing results file", "Error writing results file: " + res.Message, res.FullErrorInfo);
        }
      }
      catch (Exception ex)
      {
        string innerTxt = UnrollExceptionMessage(ex);
        NotifyError("Error writing results file", "Error writing results file: " + innerTxt, ex.ToString());
      }
      // After writing into the raw file, the stored fileInfo is opened again through the full
      // OpenDataFile path, whether or not the write succeeded. The flag is cleared only after that
      // reopen completes.
      if (overrideOpenFile)
      {
        await OpenDataFile(fileInfo);
        overrideOpenFile = false;
      }
    }

    /// <summary>
    /// A null or empty name writes no link, which leaves a result file without raw data.
    /// </summary>
    private void WriteRawDataLinkToResultsFile(Writer writer, string rawDataFileName)
    {
      if (!string.IsNullOrEmpty(rawDataFileName))
      {
        writer.AddLinkToExternalAcquisition(rawDataFileName);
      }
    }

    /// <summary>
    /// A spike explorer export holds only the filter settings and the spike explorer results.
    /// </summary>
    private void SpikeExplorerResultsWriter(Writer writer)
    {
      FilterTool.SaveH5(writer);
      SpikeExplorerTool.SaveH5(writer);
    }

    /// <summary>
    /// ToolsExport writes an HDF5 file with filter and spike explorer and remembers the chosen
    /// folder. CSVExport writes comma-separated text and does not update the export folder. Other
    /// formats do nothing.
    /// </summary>
    private void OnSpikeExplorerToolEvtExport(CMosToolBase.ExportEventArgs obj)
    {
      if (obj.Format == SettingsToolBase.enExportFormat.ToolsExport)
      {
        SaveFileDialog dlg = new SaveFileDialog();
        dlg.InitialDirectory = SettingsApp.DefaultExportFolder;
        dlg.Filter = "Tools Export (*." + FileExtensions.ToolsExport + ")| *." + FileExtensions.ToolsExport;
        dlg.DefaultExt = FileExtensions.ToolsExport;
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          SettingsApp.DefaultExportFolder = Path.GetDirectoryName(dlg.FileName);
          SettingsApp.Write(ApplicationSettingsFile);
          ExportResultsToHdf5(dlg.FileName, SpikeExplorerResultsWriter);
        }
      }
      else if (obj.Format == SettingsToolBase.enExportFormat.CSVExport)
      {
        SaveFileDialog dlg = new SaveFileDialog();
        dlg.InitialDirectory = SettingsApp.DefaultExportFolder;
        dlg.Filter = "Tools Export (*." + FileExtensions.ToolsExportCSV + ")| *." + FileExtensions.ToolsExportCSV;
        dlg.DefaultExt = FileExtensions.ToolsExportCSV;
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          SpikeExplorerTool.ExportASCII(dlg.FileName, ",");
        }
      }
    }

    /// <summary>
    /// A network explorer export holds the filter settings and the network explorer results.
    /// </summary>
    private void NetworkExplorerResultsWriter(Writer writer)
    {
      FilterTool.SaveH5(writer);
      NetworkExplorerTool.SaveH5(writer);
    }

    /// <summary>
    /// Only ToolsExport is handled here; any other format leaves the request without effect.
    /// </summary>
    private void OnNetworkExplorerToolEvtExport(CMosToolBase.ExportEventArgs obj)
    {
      if (obj.Format == SettingsToolBase.enExportFormat.ToolsExport)
      {
        SaveFileDialog dlg = new SaveFileDialog();
        dlg.InitialDirectory = SettingsApp.DefaultExportFolder;
        dlg.Filter = "Tools Export (*." + FileExtensions.ToolsExport + ")| *." + FileExtensions.ToolsExport;
        dlg.DefaultExt = FileExtensions.ToolsExport;
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          SettingsApp.DefaultExportFolder = Path.GetDirectoryName(dlg.FileName);
          SettingsApp.Write(ApplicationSettingsFile);
          ExportResultsToHdf5(dlg.FileName, NetworkExplorerResultsWriter);
        }
      }
    }

    /// <summary>
    /// Async void because it is an event handler. Both dialogs suggest the raw data file's name and
    /// store the chosen folder as the export default.
    /// </summary>
    private async void OnSpikeSorterToolEvtExport(CMosToolBase.ExportEventArgs obj)
    {
      if (obj.Format == SettingsToolBase.enExportFormat.ToolsExport)
      {
        SaveFileDialog dlg = new SaveFileDialog();
        dlg.Title = "Tools Export";
        dlg.Filter = ("Tools Export (*." + FileExtensions.ToolsExport + ")| *." + FileExtensions.ToolsExport);
        dlg.FileName = DataReader.RawDataFileName;
        dlg.DefaultExt = FileExtensions.ToolsExport;
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          SettingsApp.DefaultExportFolder = Path.GetDirectoryName(dlg.FileName);
          SettingsApp.Write(ApplicationSettingsFile);
          await ExportResultsToHdf5Async(dlg.FileName, SpikeSorterWriter);
        }
      }
      else if (obj.Format == SettingsToolBase.enExportFormat.CSVExport)
      {
        SaveFileDialog dlg = new SaveFileDialog();
        dlg.Title = "CSV Export";
        dlg.Filter = "CSV files (*.csv)|*.csv";
        dlg.FileName = DataReader.RawDataFileName;
        dlg.DefaultExt = "csv";
        if (dlg.ShowDialog() == DialogResult.OK)
        {
          SettingsApp.DefaultExportFolder = Path.GetDirectoryName(dlg.FileName);
          SettingsApp.Write(ApplicationSettingsFile);
          await ExportSpikeSorterResultsToCsv(dlg.FileName);
        }
      }
    }

    /// <summary>
    /// FileMode.Create replaces any existing file, and the text is written as UTF-8. IOExceptions,
    /// such as a file held open elsewhere, get a fixed hint; other exceptions show their innermost
    /// message. The finally block always restores the UI and Idle state.
    /// </summary>
    private async Task ExportSpikeSorterResultsToCsv(string fileName)
    {
      SetTaskState(enState.SaveFile);
      EnableTools(false);

      FileInfo outFile = new FileInfo(fileName);

      try
      {
        using (FileStream fOut = outFile.Open(FileMode.Create, FileAccess.ReadWrite))
        {
          using (StreamWriter outStream = new StreamWriter(fOut, Encoding.UTF8))
          {
            await SpikeSorterTool.SaveCsv(outStream);
            outStream.Flush();
            outStream.Close();
          }
        }
      }
      catch (IOException ex)
      {
        string errMessage = "Error writing Spike Sorter export file. Please make sure that the file is" +
          " accessible and not already open.";
        NotifyError("Error writing export file", errMessage, ex.ToString());
      }
      catch (Exception ex)
      {
        string innerTxt = UnrollExceptionMessage(ex);
        NotifyError("Error writing export file", "Error writing Spike Sorter export file: " + innerTxt, ex.ToString());
      }
      finally
      {
        EnableTools(true);
        SetTaskState(enState.Idle);
      }
    }

    /// <summary>
    /// A sorter export holds the filter settings followed by the sorter results, awaited because
    /// the sorter saves asynchronously.
    /// </summary>
    private async Task SpikeSorterWriter(Writer writer)
    {
      FilterTool.SaveH5(writer);
      await SpikeSorterTool.SaveH5Async(writer);
    }

    /// <summary>
    /// Unlike SaveResultsBase, it always overwrites SourceFileID with the open file's ID and writes
    /// no raw data link. The UI is locked during the write and restored afterwards, even when the
    /// write reports an error.
    /// </summary>
    private async Task ExportResultsToHdf5Async(string fileName, ControlHdf5IO.H5ContentWriterAsync h5ContentWriter)
    {
      SetTaskState(enState.SaveFile);
      EnableTools(false);

      LabBook updatedLabBook = new LabBook();
      updatedLabBook.Copy(DataReader.FileMeta.LabBook);
      updatedLabBook.SourceFileID = DataReader.FileMeta.FileID.InstanceID;

      ExtendedResultTuple res = await ControlHdf5IO.SaveResultsToFileAsync(fileName, updatedLabBook, h5ContentWriter);

      if (!res.IsOK())
      {
        NotifyError("Error writing export file", "Error writing export file: " + res.Message, res.FullErrorInfo);
      }

      EnableTools(true);
      SetTaskState(enState.Idle);
    }

    /// <summary>
    /// The synchronous twin of ExportResultsToHdf5Async, for writers that do not await. It runs on
    /// the calling thread.
    /// </summary>
    private void ExportResultsToHdf5(string fileName, ControlHdf5IO.H5ContentWriter h5ContentWriter)
    {
      SetTaskState(enState.SaveFile);
      EnableTools(false);

      LabBook updatedLabBook = new LabBook();
      updatedLabBook.Copy(DataReader.FileMeta.LabBook);
      updatedLabBook.SourceFileID = DataReader.FileMeta.FileID.InstanceID;

      ExtendedResultTuple res = ControlHdf5IO.SaveResultsToFile(fileName, updatedLabBook, h5ContentWriter);

      if (!res.IsOK())
      {
        NotifyError("Error writing export file", "Error writing export file: " + res.Message, res.FullErrorInfo);
      }

      EnableTools(true);
      SetTaskState(enState.Idle);
    }

    /// <summary>
    /// Returns true when the units are consistent, or after the user agrees and the update has run.
    /// Returns false when the user cancels.
    /// </summary>
    private async Task<bool> CheckForSpikeSorterConsistency()
    {
      if (!SpikeSorterTool.UnitsAreInConsistentState)
      {
        DialogResult res = MessageBox.Show("There are pending changes in the Spike Sorter that need to be executed before exporting the results. Apply changes now?", "Action needed before Export", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
        if (res == DialogResult.OK)
        {
          await SpikeSorterTool.RunConsistencyUpdate();
          return true;
        }
        else
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// The filter pipeline is saved as a template file with FilterToolWriter alone, without lab
    /// book or results.
    /// </summary>
    private void OnFilterToolEvtExport(CMosToolBase.ExportEventArgs obj)
    {
      SaveFileDialog dlg = new SaveFileDialog();
      dlg.InitialDirectory = SettingsApp.DefaultExportFolder;
      dlg.Filter = ("Tools Export (*." + FileExtensions.ToolsExport + ")| *." + FileExtensions.ToolsExport);
      if (dlg.ShowDialog() == DialogResult.OK)
      {
        ExtendedResultTuple res = ControlHdf5IO.SaveTemplateToFile(dlg.FileName, FilterToolWriter);
        if (!res.IsOK())
        {
          NotifyError("Error writing filter pipeline", "Error writing filter pipeline file: " + res.Message, res.FullErrorInfo);
        }
      }
    }

    /// <summary>
    /// The reader created here fills the event's settings and pipe model. LoadTemplateFromFile also
    /// locks the UI and sets LoadFile while it reads.
    /// </summary>
    private async void OnFilterToolEvtImport(object sender, FilterTool.ImportEventArgs e)
    {
      var reader = ControlHdf5IO.CreateFilterPipelineReader(e.Settings, e.PipeModel);
      await LoadTemplateFromFile(e.FileName, reader);
    }

    private void FilterToolWriter(Writer writer)
    {
      FilterTool.SaveH5(writer);
    }

    /// <summary>
    /// Builds a template writer for the given settings and pipe model under the filter tool's ID,
    /// for callers outside this class.
    /// </summary>
    public ControlHdf5IO.H5ContentWriter CreateFilterPipelineWriter(SettingsFilterTool settings, PipeModel model)
    {
      return ControlHdf5IO.CreateFilterPipelineWriter(FilterTool.ID, settings, model);
    }

    /// <summary>
    /// Marks the data source Idle and each switched-on tool along the re-analysed path Finished.
    /// The filter connection to the unused time stamp source is redrawn with its last argument
    /// false, the value SetInstrumentStatesBeforeStaReanalysis set to true.
    /// </summary>
    private void SetInstrumentStatesAfterStaReanalysis()
    {
      SummaryTool.SetInstrumentState(SummaryTool.enTool.DataSource, SummaryTool.enInstrumentStates.Idle);
      SetSummaryToolInstrumentState(FilterTool, FilterTool.On, SummaryTool.enTool.Filter, SummaryTool.enInstrumentStates.Finished);

      if (NetworkExplorerTool.Settings.NetworkExplorer.InTimeStampDataSource.TypeID == SpikeExplorerTool.ID.TypeID)
      {
        SetSummaryToolInstrumentState(SpikeExplorerTool, SpikeExplorerTool.On, SummaryTool.enTool.SpikeExplorer, SummaryTool.enInstrumentStates.Finished);
        SummaryTool.SetInstrumentConnection(SummaryTool.enTool.Filter, SummaryTool.enTool.SpikeSorter, SummaryTool.enInstrumentConnectionStates.Disabled, false);
      }
      else if (NetworkExplorerTool.Settings.NetworkExplorer.InTimeStampDataSource.TypeID == SpikeSorterTool.ID.TypeID)
      {
        SetSummaryToolInstrumentState(SpikeSorterTool, SpikeSorterTool.On, SummaryTool.enTool.SpikeSorter, SummaryTool.enInstrumentStates.Finished);
        SummaryTool.SetInstrumentConnection(SummaryTool.enTool.Filter, SummaryTool.enTool.SpikeExplorer, SummaryTool.enInstrumentConnectionStates.Disabled, false);
      }

      SetSummaryToolInstrumentState(NetworkExplorerTool, NetworkExplorerTool.On, SummaryTool.enTool.NetworkExplorer, SummaryTool.enInstrumentStates.Finished);
    }

    /// <summary>
    /// Marks the data source, the filter, the active time stamp source and the network explorer
    /// Busy. The filter connection to the other source is flagged true only when that other tool is
    /// on.
    /// </summary>
    private void SetInstrumentStatesBeforeStaReanalysis()
    {
      SummaryTool.SetInstrumentState(SummaryTool.enTool.DataSource, SummaryTool.enInstrumentStates.Busy);
      SetSummaryToolInstrumentState(FilterTool, FilterTool.On, SummaryTool.enTool.Filter, SummaryTool.enInstrumentStates.Busy);

      if (NetworkExplorerTool.Settings.NetworkExplorer.InTimeStampDataSource.TypeID == SpikeExplorerTool.ID.TypeID)
      {
        SetSummaryToolInstrumentState(SpikeExplorerTool, SpikeExplorerTool.On, SummaryTool.enTool.SpikeExplorer, SummaryTool.enInstrumentStates.Busy);
        if (SpikeSorterTool.On)
        {
          SummaryTool.SetInstrumentConnection(SummaryTool.enTool.Filter, SummaryTool.enTool.SpikeSorter, SummaryTool.enInstrumentConnectionStates.Disabled, true);
        }
      }
      else if (NetworkExplorerTool.Settings.NetworkExplorer.InTimeStampDataSource.TypeID == SpikeSorterTool.ID.TypeID)
      {
        SetSummaryToolInstrumentState(SpikeSorterTool, SpikeSorterTool.On, SummaryTool.enTool.SpikeSorter, SummaryTool.enInstrumentStates.Busy);
        if (SpikeExplorerTool.On)
        {
          SummaryTool.SetInstrumentConnection(SummaryTool.enTool.Filter, SummaryTool.enTool.SpikeExplorer, SummaryTool.enInstrumentConnectionStates.Disabled, true);
        }
      }

      SetSummaryToolInstrumentState(NetworkExplorerTool, NetworkExplorerTool.On, SummaryTool.enTool.NetworkExplorer, SummaryTool.enInstrumentStates.Busy);
    }

    /// <summary>
    /// Re-runs the STA analysis between from and to with the given token. Batch controls are
    /// disabled meanwhile. This run does not change currentState, so OnToolEvtState keeps handling
    /// tool events during it.
    /// </summary>
    internal async Task ReanalyzeNetworkExplorerAsync(long from, long to, CancellationToken cancellationToken)
    {
      try
      {
        SetInstrumentStatesBeforeStaReanalysis();

        batchAnalysisControl.SetOperatingState(BatchAnalysis.enOperatingState.Disabled);

        var ac = CreateAnalysisConfigurator();
        ac.CancellationToken = cancellationToken;
        // Progress tuples carry a tool GUID, and SetToolProgress maps that GUID to its summary
        // slot.
        ac.ToolProgressHandler = new Progress<Tuple<Guid, int>>(SetToolProgress);
        ac.Interval = 500000;

        var runner = AnalysisRunnerFactory.CreateAnalysisRunner(ac.CreateStaAnalysisFile(from, to));
        await runner.RunAsync();
      }
      catch (Exception ex)
      {
        string innerTxt = UnrollExceptionMessage(ex);
        NotifyError("Error processing STA data", "An error occurred while processing the file: " + innerTxt, ex.ToString());
      }
      finally
      {
        // The after-states are set first, but SetSummaryToolInstrumentStates(false) below
        // recomputes each switched-on tool as Finished only if its analysis of analysisToDo is
        // complete, and Idle otherwise.
        SetInstrumentStatesAfterStaReanalysis();

        ResetProgress();
        SummaryTool.SetTask(SummaryTool.enTask.None);
        SetSummaryToolInstrumentStates(false);
        batchAnalysisControl.SetOperatingState(BatchAnalysis.enOperatingState.Idle);
        EnableTools(true);
        SetTaskState(enState.Idle);
      }
    }

    /// <summary>
    /// Locks every tool but the summary tool, which keeps its Stop. It builds the summary in
    /// FromResult mode. When the previous mode was Direct, it switches back and reloads the segment
    /// the summary view shows.
    /// </summary>
    internal async Task ProcessSummaryAsync(CancellationToken cancellationToken)
    {
      try
      {
        batchAnalysisControl.SetOperatingState(BatchAnalysis.enOperatingState.Disabled);
        SetTaskState(enState.CreateSummary);

        foreach (CMosToolBase tool in tools)
        {
          if (tool.ID.InstanceID != SummaryTool.ID.InstanceID)
          {
            tool.EnableUI(false);
          }
        }

        SummaryTool.SetTask(SummaryTool.enTask.CreateSummary);
        enProcessingMode previousMode = processingMode;
        SetProcessingMode(enProcessingMode.FromResult);

        // Clears the filter's buffer before the run.
        FilterTool.ClearBuffer();

        var ac = CreateAnalysisConfigurator();
        ac.CancellationToken = cancellationToken;
        // The task progress handler has no callback, so task progress is not displayed during a
        // summary.
        ac.TaskProgressHandler = new Progress<Tuple<Guid, int>>();
        ac.Interval = 500000;

        var runner = AnalysisRunnerFactory.CreateAnalysisRunner(ac.CreateSummaryProcessingList());
        await runner.RunAsync();

        if (previousMode == enProcessingMode.Direct) // Reload data.
        {
          SetProcessingMode(enProcessingMode.Direct);
          // If Stop cancelled the summary, a fresh source is created so the reload of the explored
          // segment still runs.
          if (processCancellationTokenSource.IsCancellationRequested)
          {
            processCancellationTokenSource.Dispose();
            processCancellationTokenSource = new CancellationTokenSource();
            ac.CancellationToken = processCancellationTokenSource.Token;
          }
          var runner2 = AnalysisRunnerFactory.CreateAnalysisRunner(ac.CreateLoadExploreDataList(SummaryTool.SegmentFrom, SummaryTool.SegmentTo));
          await runner2.RunAsync();
        }
      }
      catch (Exception ex)
      {
        string innerTxt = UnrollExceptionMessage(ex);
        NotifyError("Error processing file", "An error occurred while processing the file: " + innerTxt, ex.ToString());
      }
      finally
      {
        ResetProgress();
        SummaryTool.SetTask(SummaryTool.enTask.None);
        SetSummaryToolInstrumentStates(false);
        batchAnalysisControl.SetOperatingState(BatchAnalysis.enOperatingState.Idle);
        EnableTools(true);
        SetTaskState(enState.Idle);
      }
    }

    /// <summary>
    /// True when the raw data explorer or the spike explorer is on, a file is open and the mode is
    /// not Batch. For example, with only the sorter on, it is false.
    /// </summary>
    private bool CanProcessSegment()
    {
      if ((RawDataExplorerTool.On || SpikeExplorerTool.On) && DataReader.IsFileOpen && (processingMode != enProcessingMode.Batch))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Starts a segment run when Idle and cancels a running segment run. In any other state the
    /// call does nothing.
    /// </summary>
    public async Task StartStopProcessSegment()
    {
      if (currentState == enState.Idle)
      {
        processCancellationTokenSource = new CancellationTokenSource();
        await ProcessSegmentAsync(processCancellationTokenSource.Token);
        processCancellationTokenSource?.Dispose();
      }
      else if (currentState == enState.ProcessSegment)
      {
        CancelProcessing();
      }
    }

    /// <summary>
    /// Returns early, before any state changes, when CanProcessSegment is false. The finally block
    /// still resets progress, states and the UI.
    /// </summary>
    internal async Task ProcessSegmentAsync(CancellationToken cancellationToken)
    {
      try
      {
        if (!CanProcessSegment())
        {
          return;
        }
        batchAnalysisControl.SetOperatingState(BatchAnalysis.enOperatingState.Disabled);
        SetTaskState(enState.ProcessSegment);

        foreach (CMosToolBase tool in tools)
        {
          if (tool.ID.InstanceID != SummaryTool.ID.InstanceID)
          {
            tool.EnableUI(false);
          }
        }

        SummaryTool.SetTask(SummaryTool.enTask.ProcessSegment);

        SetProcessingMode(enProcessingMode.Direct);

        long completeRecordingDuration = DataReader.FileMeta.LabBook.RecordingDuration;
        long tick = DataReader.OutSensorData.Tick;
        long from = SummaryTool.SegmentFrom;
        long to = SummaryTool.SegmentTo;

        // Segments shorter than one tick are widened to one tick. Example with tick 100 and
        // duration 10000: 500 to 550 becomes 500 to 600. 9950 to 9960 is within 2 ticks of the
        // end, so it becomes 9860 to 9960. A start below 100 always extends forward.
        if (to - from < tick)
        {
          if ((to <= (completeRecordingDuration - 2 * tick)) || (from < tick))
            to = from + tick;
          else
            from = to - tick;
        }
        // The three analysis tools and analysisToDo all get this one segment, labelled Explore.
        SetAnalysisInterval(ref analysisToDo, "Explore", from, to);
        SetSummaryToolInstrumentStates(true);

        // Old results are removed so the tools show only this segment.
        FilterTool.ClearBuffer();
        SpikeSorterTool.Clear();
        SpikeExplorerTool.Clear();
        NetworkExplorerTool.Clear();

        var ac = CreateAnalysisConfigurator();
        ac.CancellationToken = cancellationToken;
        ac.TaskProgressHandler = new Progress<Tuple<Guid, int>>(SetToolProgress);
        // Uses the segment's own length here, where file, summary and STA runs use a fixed value.
        ac.Interval = to - from;
        ac.TotalProgressHandler = new Progress<int>();

        var runner = AnalysisRunnerFactory.CreateAnalysisRunner(ac.CreateSegmentProcessingList(from, to));
        await runner.RunAsync();
      }
      catch (Exception ex)
      {
        string innerTxt = UnrollExceptionMessage(ex);
        NotifyError("Error processing file", "An error occurred while processing the file: " + innerTxt, ex.ToString());
      }
      finally
      {
        ResetProgress();
        SummaryTool.SetTask(SummaryTool.enTask.None);
        SetSummaryToolInstrumentStates(false);
        batchAnalysisControl.SetOperatingState(BatchAnalysis.enOperatingState.Idle);
        EnableTools(true);
        SetTaskState(enState.Idle);
      }
    }

    /// <summary>
    /// When Idle and file processing is allowed, switches the raw data explorer off and shows it
    /// Disabled. It then runs ProcessFileAsync on the thread pool in FromResult mode and restores
    /// Idle afterwards. A call during ProcessFile cancels that run instead.
    /// </summary>
    public async Task StartStopProcessFile()
    {
      if (currentState == enState.Idle)
      {
        if (!CanProcessFile())
        {
          return;
        }
        RawDataExplorerTool.On = false;
        SummaryTool.SetInstrumentState(SummaryTool.enTool.RawDataExplorer, SummaryTool.enInstrumentStates.Disabled);
        SetTaskState(enState.ProcessFile);
        SetProcessingMode(enProcessingMode.FromResult);
        EnableTools(false);
        processCancellationTokenSource = new CancellationTokenSource();
        await Task.Run(() => ProcessFileAsync(false, processCancellationTokenSource.Token));
        processCancellationTokenSource?.Dispose();
        EnableTools(true);
        SetTaskState(enState.Idle);
      }
      else if (currentState == enState.ProcessFile)
      {
        CancelProcessing();
      }
    }

    /// <summary>
    /// Processes the whole recording, from 0 to the reader's current end. Task and UI state are
    /// left to the caller: StartStopProcessFile or ProcessBatchAsync.
    /// </summary>
    internal async Task ProcessFileAsync(bool batch, CancellationToken cancellationToken)
    {
      try
      {
        // Read before the sensor buffer is cleared further down.
        long to = DataReader.OutSensorData.To;
        long from = 0;
        SetAnalysisInterval(ref analysisToDo, "Process File", from, to);

        SummaryTool.SetTask(SummaryTool.enTask.ProcessFile);
        SetSummaryToolInstrumentStates(true);

        DataReader.OutSensorData.Clear();
        SpikeExplorerTool.Clear();
        NetworkExplorerTool.Clear();
        SpikeSorterTool.Clear();
        // Only batch runs also clear the summary tool's spike buffer.
        if (batch)
        {
          SummaryTool.OutSpikeData.Clear();
        }
        FilterTool.ClearBuffer();

        var ac = CreateAnalysisConfigurator();
        ac.Batch = batch;
        ac.CancellationToken = cancellationToken;
        ac.TaskProgressHandler = new Progress<Tuple<Guid, int>>();
        ac.ToolProgressHandler = new Progress<Tuple<Guid, int>>(SetToolProgress);
        // Overall progress goes to SetFileAnalysisProgress, which passes it on only when the mode
        // is not Batch.
        ac.TotalProgressHandler = new Progress<int>(SetFileAnalysisProgress);
        ac.Interval = 500000;

        var runner = AnalysisRunnerFactory.CreateAnalysisRunner(ac.CreateFileProcessingList());
        await runner.RunAsync();
      }
      catch (Exception ex)
      {
        string innerTxt = UnrollExceptionMessage(ex);
        NotifyError("Error processing file", "An error occurred while processing the file: " + innerTxt, ex.ToString());
      }
      finally
      {
        ResetProgress();
        SummaryTool.SetTask(SummaryTool.enTask.None);
        SetSummaryToolInstrumentStates(false);
      }
    }

    /// <summary>
    /// Runs every selected file whose input path exists: open, process on the thread pool, save
    /// unless cancelled, then mark Complete or Incomplete. Files missing on disk are skipped and
    /// not counted. Cancelling stops the loop before the next file.
    /// </summary>
    public async Task ProcessBatchAsync()
    {
      if (!CanProcessBatch())
      {
        return;
      }

      RawDataExplorerTool.On = false;
      SummaryTool.SetInstrumentState(SummaryTool.enTool.RawDataExplorer, SummaryTool.enInstrumentStates.Disabled);
      SetTaskState(enState.ProcessBatch);
      batchAnalysisControl.SetOperatingState(BatchAnalysis.enOperatingState.Running);
      EnableTools(false);

      processCancellationTokenSource = new CancellationTokenSource();

      int totalFileCount = 0;

      var selectedFiles = BatchAnalysisOrganizer.GetSelectedFiles();

      // Counts the non-excluded files for the progress display and resets each of them to
      // Selected.
      foreach (BatchAnalysis.FileInfo fileInfo in selectedFiles)
      {
        if (fileInfo.State != BatchAnalysis.enFileAnalysisState.Excluded)
        {
          fileInfo.State = BatchAnalysis.enFileAnalysisState.Selected;
          totalFileCount++;
        }
      }

      int finishedFileCount = 0;

      foreach (var fileInfo in selectedFiles)
      {
        if (processCancellationTokenSource.IsCancellationRequested)
        {
          break;
        }

        if (File.Exists(fileInfo.InputPath))
        {
          bool complete = true;
          if (processCancellationTokenSource.IsCancellationRequested)
          {
            complete = false;
            break;
          }

          // Reports progress before each file; for example, the third of three files shows 2 of 3
          // finished.
          batchAnalysisControl.SetBatchAnalysisProgress(totalFileCount, finishedFileCount);

          fileInfo.State = BatchAnalysis.enFileAnalysisState.InProcess;
          string outputPath = MakeBatchOutputFileName(fileInfo);
          // The shared reader is reused. The open raises its file-state event, so every tool
          // handles the newly opened file before processing starts.
          if (await DataReader.OpenFile(fileInfo.InputPath, true))
          {
            SpikeSorterTool.DataSource = new ReaderWrapper(DataReader, null, null);
            // OpenDataFile's state setup is not run in batch mode, so the summary view is
            // refreshed from the current On flags instead.
            SetSummaryViewToolsOnOffState();
            await Task.Run(() => ProcessFileAsync(true, processCancellationTokenSource.Token));
            if (!processCancellationTokenSource.IsCancellationRequested)
            {
              // Writes the full results to the unique output name, with the raw data link, as an
              // interactive save does.
              await SaveResultsBase(outputPath);
            }
            else
            {
              complete = false;
            }
          }
          else
          {
            MessageBox.Show("Error opening file " + fileInfo.InputPath, "Error opening file");
            complete = false;
          }

          if (complete)
          {
            fileInfo.State = BatchAnalysis.enFileAnalysisState.Complete;
            batchAnalysisControl.SetFileAnalysisCycleProgress(100);
            // Waits 500 ms after each complete file on the thread pool, which keeps the UI thread
            // free during the pause.
            await Task.Run(() => System.Threading.Thread.Sleep(500));
          }
          else
          {
            fileInfo.State = BatchAnalysis.enFileAnalysisState.Incomplete;
          }
          finishedFileCount++;
        }
      }
      processCancellationTokenSource?.Dispose();
      batchAnalysisControl.SetOperatingState(BatchAnalysis.enOperatingState.Idle);
      EnableTools(true);
      SetTaskState(enState.Idle);
    }

    /// <summary>
    /// Replaces the intervals of the spike explorer, network explorer, sorter and analysisToDo with
    /// one interval, stored under key 1 with ID 1. IsAnalysisComplete later checks that same
    /// interval.
    /// </summary>
    private void SetAnalysisInterval(ref AnalysisInfo analysisInfo, string label, long from, long to)
    {
      SpikeExplorerTool.ClearIntervals();
      NetworkExplorerTool.ClearIntervals();
      SpikeSorterTool.ClearIntervals();
      analysisInfo.Intervals.Clear();
      analysisInfo.Intervals.Add(1, new AnalysisInfo.Interval());
      analysisInfo.Intervals[1].ID = 1;
      analysisInfo.Intervals[1].From = from;
      analysisInfo.Intervals[1].To = to;
      analysisInfo.Intervals[1].Label = label;
      SpikeExplorerTool.SetInterval(analysisInfo.Intervals[1]);
      NetworkExplorerTool.SetInterval(analysisInfo.Intervals[1]);
      SpikeSorterTool.SetInterval(analysisInfo.Intervals[1]);
    }

    /// <summary>
    /// True when the sorter or the spike explorer is on, a file is open and the mode is not Batch.
    /// </summary>
    private bool CanProcessFile()
    {
      if ((SpikeSorterTool.On || SpikeExplorerTool.On) && DataReader.IsFileOpen && (processingMode != enProcessingMode.Batch))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Follows InnerException to the end of the chain. For example, an exception wrapping an
    /// IOException yields the IOException's message.
    /// </summary>
    private string UnrollExceptionMessage(Exception ex)
    {
      Exception exInner = ex;
      while (exInner.InnerException != null)
      {
        exInner = exInner.InnerException;
      }
      return exInner.Message;
    }

    /// <summary>
    /// Each run gets a new configurator with the shared reader, the data source GUID and all six
    /// tools. Callers then set the token, progress handlers and interval.
    /// </summary>
    private AnalysisConfigurator CreateAnalysisConfigurator()
    {
      return new AnalysisConfigurator()
      {
        RawDataReader = DataReader,
        DataSourceInstanceID = dataSourceInstanceID,
        SpikeSorterTool = SpikeSorterTool,
        FilterTool = FilterTool,
        SpikeExplorerTool = SpikeExplorerTool,
        NetworkExplorerTool = NetworkExplorerTool,
        SummaryTool = SummaryTool,
        RawDataExplorerTool = RawDataExplorerTool
      };
    }

    /// <summary>
    /// With true, the data source and every switched-on tool are set Busy. With false, they are set
    /// Idle, or Finished where SetSummaryToolInstrumentState finds the analysis complete.
    /// Switched-off tools keep their slot state.
    /// </summary>
    private void SetSummaryToolInstrumentStates(bool isProcessing)
    {
      SummaryTool.enInstrumentStates state = SummaryTool.enInstrumentStates.Idle;
      if (isProcessing)
      {
        state = SummaryTool.enInstrumentStates.Busy;
      }
      SummaryTool.SetInstrumentState(SummaryTool.enTool.DataSource, state);
      SetSummaryToolInstrumentState(FilterTool, FilterTool.On, SummaryTool.enTool.Filter, state);
      SetSummaryToolInstrumentState(RawDataExplorerTool, RawDataExplorerTool.On, SummaryTool.enTool.RawDataExplorer, state);
      SetSummaryToolInstrumentState(SpikeExplorerTool, SpikeExplorerTool.On, SummaryTool.enTool.SpikeExplorer, state);
      SetSummaryToolInstrumentState(NetworkExplorerTool, NetworkExplorerTool.On, SummaryTool.enTool.NetworkExplorer, state);
      SetSummaryToolInstrumentState(SpikeSorterTool, SpikeSorterTool.On, SummaryTool.enTool.SpikeSorter, state);
    }

    /// <summary>
    /// Does nothing for inactive tools. Finished replaces Idle only for analysis tools that report
    /// analysisToDo's intervals as complete; Busy is always shown as Busy.
    /// </summary>
    private void SetSummaryToolInstrumentState(CMosToolBase tool, bool active, SummaryTool.enTool toolEnum, SummaryTool.enInstrumentStates state)
    {
      if (active)
      {
        CMosAnalysisToolBase analysisTool = tool as CMosAnalysisToolBase; // Only CMosAnalysisToolBase instances provide IsAnalysisComplete!
        if (analysisTool != null && state == SummaryTool.enInstrumentStates.Idle && analysisTool.IsAnalysisComplete(analysisToDo.Intervals))
        {
          SummaryTool.SetInstrumentState(toolEnum, SummaryTool.enInstrumentStates.Finished);
        }
        else
        {
          SummaryTool.SetInstrumentState(toolEnum, state);
        }
      }
    }

    /// <summary>
    /// An empty selection, or one with only excluded files, gives false. Otherwise the result
    /// depends on whether the summary tool, spike explorer or sorter is on.
    /// </summary>
    private bool CanProcessBatch()
    {
      var selectedFiles = BatchAnalysisOrganizer.GetSelectedFiles();
      foreach (var selectedFile in selectedFiles)
      {
        if (selectedFile.State != BatchAnalysis.enFileAnalysisState.Excluded)
        {
          return (SummaryTool.On || SpikeExplorerTool.On || SpikeSorterTool.On);
        }
      }
      return false;
    }

    /// <summary>
    /// When a cursor lies beyond the recording duration or both cursors are equal, returns a
    /// corrected copy with cursors at 0 and the smaller of 500000 and the duration. For example,
    /// cursors 0 and 0 with duration 300000 give 0 and 300000. The settings passed in are never
    /// changed.
    /// </summary>
    private SettingsSummaryToolCollection CorrectSummaryToolSettings(SettingsSummaryToolCollection settings)
    {
      if ((settings.SummaryToolSettings.SelectedCursor1TimeStamp > DataReader.FileMeta.LabBook.RecordingDuration) ||
          (settings.SummaryToolSettings.SelectedCursor2TimeStamp > DataReader.FileMeta.LabBook.RecordingDuration) ||
          (settings.SummaryToolSettings.SelectedCursor1TimeStamp == settings.SummaryToolSettings.SelectedCursor2TimeStamp))
      {
        SettingsSummaryTool correctedSettingsSummaryTool = new SettingsSummaryTool(settings.SummaryToolSettings.ID.Instance);
        correctedSettingsSummaryTool.Copy(settings.SummaryToolSettings);
        correctedSettingsSummaryTool.SelectedCursor1TimeStamp = 0;
        correctedSettingsSummaryTool.SelectedCursor2TimeStamp = Math.Min(500000, DataReader.FileMeta.LabBook.RecordingDuration);

        SettingsSummaryToolCollection correctedSettings = new SettingsSummaryToolCollection();
        correctedSettings.Copy(settings);
        correctedSettings.SummaryToolSettings = correctedSettingsSummaryTool;
        return correctedSettings;
      }
      else
      {
        return settings;
      }
    }


    /// <summary>
    /// Starts from the organizer's output path for the input file and creates its folder if needed.
    /// If that file is free, it is returned unchanged. Otherwise a four-digit counter is tried from
    /// 1 upward: name_0001, then name_0002, each with the tool results extension.
    /// </summary>
    private string MakeBatchOutputFileName(BatchAnalysis.FileInfo fileInfo)
    {
      string fileName = BatchAnalysisOrganizer.FileInfo[fileInfo.InputPath].OutputPath;
      if (!Directory.Exists(Path.GetDirectoryName(fileName)))
      {
        Directory.CreateDirectory(Path.GetDirectoryName(fileName));
      }
      string fName = Path.GetFileNameWithoutExtension(fileName);
      foreach (char ic in Path.GetInvalidFileNameChars())
      {
        // Invalid file name characters are replaced with underscores, which affects only the
        // counter names built below.
        fName = fName.Replace(ic, '_');
      }
      string fNameNoCnt = Path.Combine(Path.GetDirectoryName(fileName), fName);
      int suffix = 0;
      while (File.Exists(fileName))
      {
        suffix++;
        fileName = fNameNoCnt + "_" + suffix.ToString("0000") + "." + FileExtensions.ToolResults;
      }
      return fileName;
    }

    /// <summary>
    /// Cancels whichever run currently owns the shared source; with no source yet, it does nothing.
    /// </summary>
    internal void CancelProcessing()
    {
      processCancellationTokenSource?.Cancel();
    }

    /// <summary>
    /// Caps the display at 99 percent, rounding half away from zero: 100 shows as 99, and 50 gives
    /// 49.5, which shows as 50. The batch loop sets 100 itself after a file completes.
    /// </summary>
    private void SetFileAnalysisProgress(int progress)
    {
      if (processingMode != enProcessingMode.Batch)
      {
        batchAnalysisControl.SetFileAnalysisCycleProgress((int)Math.Round(0.99 * progress, MidpointRounding.AwayFromZero));
      }
    }

    /// <summary>
    /// Walks every enTool value, the DataSource slot included.
    /// </summary>
    private void ResetProgress()
    {
      foreach (SummaryTool.enTool tool in Enum.GetValues(typeof(SummaryTool.enTool)))
      {
        SummaryTool.SetInstrumentProgress(tool, 0);
      }
    }

    /// <summary>
    /// GUIDs missing from toolIDToInstrument, such as the summary tool's, are ignored.
    /// </summary>
    private void SetToolProgress(Tuple<Guid, int> toolProgress)
    {
      Guid toolId = toolProgress.Item1;
      if (toolIDToInstrument.ContainsKey(toolId))
      {
        SummaryTool.SetInstrumentProgress(toolIDToInstrument[toolId], toolProgress.Item2);
      }
    }

    /// <summary>
    /// The field is written before the event is raised, so handlers reading currentState see the
    /// new task.
    /// </summary>
    private void SetTaskState(enState task)
    {
      currentState = task;
      EvtTaskState?.Invoke(new StateEventArgs(task));
    }

    /// <summary>
    /// In Direct mode, a tool needing upstream data triggers a segment run using the tool's own
    /// cancellation source, which is disposed afterwards. In other modes the request is ignored.
    /// </summary>
    private async void OnToolEvtPredecessorDataRequired(CMosToolBase.PredecessorDataRequiredEventArgs obj)
    {
      if (processingMode == enProcessingMode.Direct)
      {
        await ProcessSegmentAsync(obj.CancellationTokenSource.Token);
        obj.CancellationTokenSource?.Dispose();
      }
    }

    /// <summary>
    /// Summary tool progress is dropped. Filter progress also drives the data source slot, because
    /// the filter reads the data source.
    /// </summary>
    private void OnToolEvtProgress(CMosToolBase.ProgressEventArgs obj)
    {
      if (obj.ID.InstanceID == SummaryTool.ID.InstanceID)
      {
        return;
      }

      if (obj.ID.InstanceID == FilterTool.ID.InstanceID)
      {
        SetToolProgress(new Tuple<Guid, int>(dataSourceInstanceID, obj.Progress));
      }

      SetToolProgress(new Tuple<Guid, int>(obj.ID.InstanceID, obj.Progress));
    }

    /// <summary>
    /// Summary tool events are ignored. Outside program runs, Busy or BusyPredecessor sets ToolBusy
    /// and locks every other tool, but only Busy marks the tool's slot. Idle shows Finished or
    /// Idle, zeroes its progress, unlocks every tool and returns the task to Idle.
    /// </summary>
    private void OnToolEvtState(CMosToolBase.StateEventArgs obj)
    {
      if (obj.ID.InstanceID == SummaryTool.ID.InstanceID)
      {
        return;
      }
      // The program's own runs set the task and tool states themselves: the Busy and Idle of each
      // processing step would unlock the program mid-run and take its Stop away. A switched-off
      // tool that is locked or unlocked has no state to show.
      if (currentState == enState.ProcessSegment || currentState == enState.ProcessFile || currentState == enState.ProcessBatch ||
        currentState == enState.CreateSummary || !tools.Find(t => t.ID.InstanceID == obj.ID.InstanceID).On)
      {
        return;
      }

      Guid toolID = obj.ID.InstanceID;
      if (obj.State == CMosToolBase.enState.Busy || obj.State == CMosToolBase.enState.BusyPredecessor)
      {
        SetTaskState(enState.ToolBusy);
        if (obj.State == CMosToolBase.enState.Busy)
        {
          SummaryTool.SetInstrumentState(toolIDToInstrument[toolID], SummaryTool.enInstrumentStates.Busy);
          if (obj.ID.InstanceID == FilterTool.ID.InstanceID)
          {
            SummaryTool.SetInstrumentState(SummaryTool.enTool.DataSource, SummaryTool.enInstrumentStates.Busy);
          }
        }
        foreach (CMosToolBase tool in tools)
        {
          if (obj.ID.InstanceID != tool.ID.InstanceID)
          {
            tool.EnableUI(false);
          }
        }
      }
      else if (obj.State == CMosToolBase.enState.Idle)
      {
        if (obj.ID.InstanceID == FilterTool.ID.InstanceID)
        {
          SummaryTool.SetInstrumentState(SummaryTool.enTool.DataSource, SummaryTool.enInstrumentStates.Idle);
        }
        // Only the spike explorer, network explorer and sorter can show Finished, and only when
        // switched on with analysisToDo complete. The filter and raw data explorer return to Idle.
        if (
          (
          (obj.ID.InstanceID == SpikeExplorerTool.ID.InstanceID) && SpikeExplorerTool.On && ((CMosAnalysisToolBase)SpikeExplorerTool).IsAnalysisComplete(analysisToDo.Intervals)) || // Only CMosAnalysisToolBase instances provide IsAnalysisComplete!
          ((obj.ID.InstanceID == NetworkExplorerTool.ID.InstanceID) && NetworkExplorerTool.On && ((CMosAnalysisToolBase)NetworkExplorerTool).IsAnalysisComplete(analysisToDo.Intervals)) || 
          ((obj.ID.InstanceID == SpikeSorterTool.ID.InstanceID) && SpikeSorterTool.On && ((CMosAnalysisToolBase)SpikeSorterTool).IsAnalysisComplete(analysisToDo.Intervals))
          )
        {
          SummaryTool.SetInstrumentState(toolIDToInstrument[toolID], SummaryTool.enInstrumentStates.Finished);
        }
        else
        {
          SummaryTool.SetInstrumentState(toolIDToInstrument[toolID], SummaryTool.enInstrumentStates.Idle);
        }
        SetToolProgress(new Tuple<Guid, int>(obj.ID.InstanceID, 0));
        EnableTools(true);
        SetTaskState(enState.Idle);
      }
    }

    /// <summary>
    /// The event selection is passed to both tools that display events.
    /// </summary>
    private void OnSummaryToolSelectedEventsChanged(SummaryTool.EventSelectionEventArgs obj)
    {
      RawDataExplorerTool.SetSelectedEvents(obj.EventSelection);
      SpikeExplorerTool.SetSelectedEvents(obj.EventSelection);
    }

    /// <summary>
    /// The check boxes of the summary view's tool tree set the On flags of the five other tools.
    /// Allowed actions are then recomputed from them.
    /// </summary>
    private void OnSummaryToolEvtToolTreeSelectionChanged(SummaryTool.ToolTreeSelectionEventArgs obj)
    {
      FilterTool.On = obj.ToolStates[SummaryTool.enTool.Filter];
      RawDataExplorerTool.On = obj.ToolStates[SummaryTool.enTool.RawDataExplorer];
      SpikeExplorerTool.On = obj.ToolStates[SummaryTool.enTool.SpikeExplorer];
      NetworkExplorerTool.On = obj.ToolStates[SummaryTool.enTool.NetworkExplorer];
      SpikeSorterTool.On = obj.ToolStates[SummaryTool.enTool.SpikeSorter];
      EvtPossibleActions?.Invoke(new PossibleActionEventArgs(CanProcessSegment(), CanProcessFile()));
    }

    /// <summary>
    /// Only connections into the network explorer are acted on.
    /// </summary>
    void OnSummaryToolEvtToolTreeConnectionChanged(SummaryTool.ToolTreeConnectionEventArgs obj)
    {
      if (obj.Sink == SummaryTool.enTool.NetworkExplorer)
      {
        SetNetworkExplorerTimeStampData(obj.Connected, obj.Source);
      }
    }

    /// <summary>
    /// A connection from another source leaves the input as it was, while a disconnect sets it to
    /// null. Results are cleared except while loading a file, where just-loaded STAs must stay.
    /// </summary>
    void SetNetworkExplorerTimeStampData(bool connected, SummaryTool.enTool source)
    {
      if (connected)
      {
        if (source == SummaryTool.enTool.SpikeExplorer)
        {
          NetworkExplorerTool.InTimeStampData = SpikeExplorerTool.OutTimeStampData;
        }
        if (source == SummaryTool.enTool.SpikeSorter)
        {
          NetworkExplorerTool.InTimeStampData = SpikeSorterTool.OutTimeStampData;
        }
      }
      else
      {
        NetworkExplorerTool.InTimeStampData = null;
      }

      if (currentState != enState.LoadFile)
      {
        NetworkExplorerTool.Clear();
      }
    }

    /// <summary>
    /// Starting a summary creates a new shared source; Stop cancels whichever run currently owns
    /// it.
    /// </summary>
    private async void OnSummaryToolEvtCommand(SummaryTool.CommandEventArgs obj)
    {
      switch (obj.Command)
      {
        case SummaryTool.enCommand.StartCreateSummary:
          processCancellationTokenSource = new CancellationTokenSource();
          await ProcessSummaryAsync(processCancellationTokenSource.Token);
          processCancellationTokenSource?.Dispose();
          break;
        case SummaryTool.enCommand.Stop:
          CancelProcessing();
          break;
      }
    }

    /// <summary>
    /// Every segment change starts a new segment run with a fresh source. ProcessSegmentAsync
    /// itself returns early when processing is not allowed.
    /// </summary>
    private async void OnSummaryToolEvtSegmentChanged(SummaryTool.SegmentChangedEventArgs obj)
    {
      processCancellationTokenSource = new CancellationTokenSource();
      await ProcessSegmentAsync(processCancellationTokenSource.Token);
      processCancellationTokenSource?.Dispose();
    }

    /// <summary>
    /// The event brings its own source, which is disposed once the re-analysis ends.
    /// </summary>
    private async void OnNetworkExplorerReanalyze(NetworkExplorerTool.ReanalyzeEventArgs e)
    {
      await ReanalyzeNetworkExplorerAsync(e.From, e.To, e.CancellationTokenSource.Token);
      e.CancellationTokenSource?.Dispose();
    }

    private void OnSpikeSorterRequestUpdateDataSource(object sender, EventArgs e)
    {
      UpdateSpikeSorterDataSource();
    }

    /// <summary>
    /// Reads the filter's complete settings on the filter view's thread with Invoke. The sorter
    /// then gets a data source carrying the pipe model and a cloner built from the filter library.
    /// </summary>
    private void UpdateSpikeSorterDataSource()
    {
      var args = (Tuple<SettingsFilterTool, PipeModel, LibModel>)FilterTool.View.Invoke(new DelegateGetFilterSettings(FilterTool.GetCompleteSettings));
      Func<PipeModel, PipeModel> clonePipeModel = CreatePipeModelCloner(args.Item3);
      SpikeSorterTool.DataSource = new ReaderWrapper(DataReader, args.Item2, clonePipeModel);
    }

    /// <summary>
    /// Each call of the returned function builds a new PipeModel on the filter library. It
    /// deep-copies the given model into it on the filter view's thread, and Invoke waits until the
    /// copy is done.
    /// </summary>
    private Func<PipeModel, PipeModel> CreatePipeModelCloner(LibModel filterProvider)
    {
      return originalModel =>
      {
        PipeModel copy = new PipeModel(filterProvider);
        FilterTool.View.Invoke(new DelegateDeepCopy(copy.DeepCopy), originalModel);
        return copy;
      };
    }

    /// <summary>
    /// While sorting, the shared source is replaced by the sorter's, after disposing the old one,
    /// so Stop and StartStopProcessFile cancel the sorting. The ProcessFile state also keeps
    /// OnToolEvtState from reacting to tool events.
    /// </summary>
    private void OnSpikeSorterUpdateInProgress(object sender, SpikeSorterTool.SortingInProgressEventArgs e)
    {
      if (e.InProgress)
      {
        processCancellationTokenSource?.Dispose();
        processCancellationTokenSource = e.CancellationTokenSource;
      }
      SetTaskState(e.InProgress ? enState.ProcessFile : enState.Idle);
    }

    private void OnSpikeSorterError(object sender, SpikeSorterTool.ErrorEventArgs e)
    {
      NotifyError(e.Caption, e.ErrorMessage, e.FullErrorInfo);
    }

    /// <summary>
    /// Stores the mode, hands it to every tool, then raises EvtProcessingMode.
    /// </summary>
    public void SetProcessingMode(enProcessingMode mode)
    {
      processingMode = mode;
      foreach (CMosToolBase tool in tools)
      {
        tool.ProcessingMode = mode;
      }
      EvtProcessingMode?.Invoke(new ModeEventArgs(mode));
    }


    /// <summary>
    /// Shows the lab book dialog only when a file's metadata has a lab book; the false argument is
    /// passed as given.
    /// </summary>
    public void SetLabbookEntries()
    {
      if (DataReader?.FileMeta?.LabBook != null)
      {
        DlgLabBook dlgLabBook = new DlgLabBook(this.DataReader.FileMeta.LabBook, false);
        dlgLabBook.ShowDialog();
      }
    }

    /// <summary>
    /// Delegate types for Control.Invoke, which needs a concrete delegate to marshal calls onto the
    /// filter view's thread.
    /// </summary>
    private delegate Tuple<SettingsFilterTool, PipeModel, LibModel> DelegateGetFilterSettings();
    private delegate void DelegateDeepCopy(PipeModel model);

    /// <summary>
    /// Raises EvtError with this Control as sender; nothing is shown here directly.
    /// </summary>
    private void NotifyError(string caption, string message, string fullExceptionInfo)
    {
      EvtError?.Invoke(this, new ErrorEventArgs(caption, message, fullExceptionInfo));
    }

    /// <summary>
    /// Locks the UI, shows the wait cursor while the template is written on the thread pool, then
    /// restores both.
    /// </summary>
    public async Task SaveTemplate(string fileName)
    {
      SetTaskState(enState.SaveFile);
      EnableTools(false);

      Cursor.Current = Cursors.WaitCursor;
      await SaveTemplateAsync(fileName);
      Cursor.Current = Cursors.Default;

      EnableTools(true);
      SetTaskState(enState.Idle);
    }

    private async Task SaveTemplateAsync(string fileName)
    {
      // Errors come back as a result tuple and are reported; nothing is thrown to the caller.
      ExtendedResultTuple res = await Task.Run(() => ControlHdf5IO.SaveTemplateToFile(fileName, TemplateWriter));

      if (!res.IsOK())
      {
        NotifyError("Error writing template file", "Error writing template file: " + res.Message, res.FullErrorInfo);
      }
    }

    /// <summary>
    /// A template stores settings only, written for filter, spike explorer, network explorer,
    /// sorter and summary in that order.
    /// </summary>
    private void TemplateWriter(Writer writer)
    {
      FilterTool.SaveTemplateH5(writer);
      SpikeExplorerTool.SaveTemplateH5(writer);
      NetworkExplorerTool.SaveTemplateH5(writer);
      SpikeSorterTool.SaveTemplateH5(writer);
      SummaryTool.SaveTemplateH5(writer);
    }

    /// <summary>
    /// Maps each tool's TypeID to its full ID for the five tools that save to files; the raw data
    /// explorer is left out.
    /// </summary>
    private Dictionary<Guid, Identifier> GetToolIdentifierDictionary()
    {
      return new Dictionary<Guid, Identifier>()
      {
        {FilterTool.TypeID, FilterTool.ID},
        {SummaryTool.TypeID, SummaryTool.ID},
        {SpikeExplorerTool.TypeID, SpikeExplorerTool.ID},
        {NetworkExplorerTool.TypeID, NetworkExplorerTool.ID},
        {SpikeSorterTool.TypeID, SpikeSorterTool.ID}
      };
    }

    public async Task LoadTemplate(string fileName)
    {
      // Delete any data in the buffers.
      SummaryTool.OutSpikeData.Clear();
      SpikeExplorerTool.Clear();
      NetworkExplorerTool.Clear();
      SpikeSorterTool.Clear();

      // Only a load that did not throw goes on to refresh On states, the summary view and allowed
      // actions.
      if (await LoadTemplateFromFile(fileName, LoadToolsFromH5TemplateFile))
      {
        CmosFileParser cmosFileParser = new CmosFileParser();
        await cmosFileParser.GetInfoFromFile(fileName);

        tools.ForEach(tool => tool.On = tool.On); // The template's On is in the settings; its setter also enables the view.
        SetSummaryViewToolsOnOffState();
        EvtPossibleActions?.Invoke(new PossibleActionEventArgs(CanProcessSegment(), CanProcessFile()));
      }
    }
    /// <summary>
    /// Locks the UI with LoadFile while the reader runs, and always restores it in finally. Returns
    /// false only when an exception was thrown; a failed result tuple is reported and still returns
    /// true.
    /// </summary>
    public async Task<bool> LoadTemplateFromFile(string fileName, ControlHdf5IO.H5TemplateContentReader reader)
    {
      try
      {
        SetTaskState(enState.LoadFile);
        EnableTools(false);

        ExtendedResultTuple res = await ControlHdf5IO.LoadTemplateFromFile(fileName, reader);

        if (!res.IsOK())
        {
          NotifyError("Error opening file", "Error opening file " + fileName + Environment.NewLine + Environment.NewLine + res.Message, res.FullErrorInfo);
        }
        return true;
      }
      catch (Exception ex)
      {
        string innerTxt = UnrollExceptionMessage(ex);
        NotifyError("Error loading template file", "An error occurred while loading the template: " + innerTxt, ex.ToString());
        return false;
      }
      finally
      {
        EnableTools(true);
        SetTaskState(enState.Idle);
      }
    }

    /// <summary>
    /// The filter restores its full saved state with LoadH5, while the other tools use their
    /// template loaders. Groups for unknown TypeIDs are skipped.
    /// </summary>
    private void LoadToolsFromH5TemplateFile(Reader reader)
    {
      foreach (Hdf5Group toolGroup in reader.FileMeta.CustomData.Values)
      {
        Identifier toolId = new Identifier();
        toolId.Read(toolGroup);
        if (toolId.TypeID == SpikeExplorerTool.TypeID)
        {
          SpikeExplorerTool.LoadTemplateH5(toolGroup);
        }
        else if (toolId.TypeID == NetworkExplorerTool.TypeID)
        {
          NetworkExplorerTool.LoadTemplateH5(toolGroup);
        }
        else if (toolId.TypeID == FilterTool.TypeID)
        {
          FilterTool.LoadH5(toolGroup);
        }
        else if (toolId.TypeID == SpikeSorterTool.TypeID)
        {
          SpikeSorterTool.LoadTemplateH5(toolGroup);
        }
        else if (toolId.TypeID == SummaryTool.TypeID)
        {
          SummaryTool.LoadTemplateH5(toolGroup);
        }
      }
    }

    /// <summary>
    /// Looks for "-o" from index 1 on, because index 0 is the program, and opens the argument after
    /// it. For example, program, -o, a.h5 opens a.h5. A trailing "-o" or a missing file does
    /// nothing, and a file the parser does not recognise is reported as an error.
    /// </summary>
    public async Task CheckLoadFileFromCommandLine()
    {
      string[] arguments = Environment.GetCommandLineArgs();
      if ((arguments.Length > 0) && arguments.Contains("-o")) // "-o" are specific files open reffering to open result files
      {
        int index = 1;
        for (; index < arguments.Length; index++)
        {
          if (arguments[index] == "-o")
            break;
        }
        if (index < arguments.Length - 1)
        {
          string filename = arguments[index + 1];
          if (File.Exists(filename))
          {
            try
            {
              CmosFileParser fileParser = new CmosFileParser();
              CmosFileParser.FileInfo fileInfo = await fileParser.GetInfoFromFile(filename);
              if (fileInfo == null)
              {
                throw new InvalidDataException("The file is no CMOS-MEA data file.");
              }
              await OpenDataFile(fileInfo);
            }
            catch (Exception ex)
            {
              string msg = "Loading of file " + filename + " failed!\r\n\r\n";
              msg += ex.Message;
              NotifyError("Error opening file", msg, ex.ToString());
            }
          }
        }
      }
    }

    /// <summary>
    /// Carries the task state passed to EvtTaskState.
    /// </summary>
    public class StateEventArgs : EventArgs
    {
      public enState State { get; private set; }
      public StateEventArgs(enState state)
      {
        State = state;
      }
    }

    /// <summary>
    /// Carries the processing mode passed to EvtProcessingMode.
    /// </summary>
    public class ModeEventArgs : EventArgs
    {
      public enProcessingMode Mode { get; private set; }
      public ModeEventArgs(enProcessingMode mode)
      {
        Mode = mode;
      }
    }

    /// <summary>
    /// Carries whether segment and file processing may start, for EvtPossibleActions.
    /// </summary>
    public class PossibleActionEventArgs : EventArgs
    {
      public bool AllowProcessSegment { get; private set; }
      public bool AllowProcessFile { get; private set; }
      public PossibleActionEventArgs(bool allowProcessSegment, bool allowProcessFile)
      {
        AllowProcessSegment = allowProcessSegment;
        AllowProcessFile = allowProcessFile;
      }
    }

    /// <summary>
    /// Carries the display text of the file names and whether raw data is available, for
    /// EvtRawDataFileState.
    /// </summary>
    public class RawDataFileStateEventArgs : EventArgs
    {
      public bool Open { get; set; }
      public string FileName { get; set; }

      public RawDataFileStateEventArgs(string fileName, bool open)
      {
        Open = open;
        FileName = fileName;
      }
    }

    /// <summary>
    /// Carries a caption, the user-facing message and the full exception text, for EvtError.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
      public ErrorEventArgs(string caption, string errorMessage, string fullException)
      {
        Caption = caption;
        ErrorMessage = errorMessage;
        FullException = fullException;
      }
      public string ErrorMessage { get; set; }
      public string Caption { get; set; }
      public string FullException { get; set; }
    }
  }
}
