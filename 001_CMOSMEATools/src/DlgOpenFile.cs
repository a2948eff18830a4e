/*
 * Lets the user pick a CMOS-MEA result or raw data file from a folder tree and hands back its path
 * and parsed details. Each refresh cancels the previous scan, runs a new one on a pool thread and
 * shows a modal busy dialog. The scan fills a fresh path-keyed dictionary, swaps it into fileInfos
 * under a lock, then builds one grid row per displayed file on the UI thread. In the two-pass
 * extension mode the busy dialog closes after the names are listed, and a second pass reads each
 * file's details, then updates or drops its row. Selecting a row shows its lab book and raw data
 * link; opening a result file checks that link first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using CMOS_MEA_Tools.Properties;
using Syncfusion.Collections;
using Syncfusion.ComponentModel;
using Syncfusion.Grouping;
using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Grid.Grouping;
using Syncfusion.Windows.Forms.Tools;
using Branelor.CMOS.Base;
using Branelor.Hdf5.FileIO;
using Branelor.Hdf5.FileIO.Helpers;
using Branelor.Tools.SetupDefinitions;

namespace CMOS_MEA_Tools
{
    public partial class DlgOpenFile : Form
    {
        /// <summary>
        /// The dialog writes the chosen input folder and the recursive flag back into the instance
        /// it was given, so the caller can read them from the same object after the dialog closes.
        /// </summary>
        public class OpenFileSettings
        {
            public OpenFileSettings()
            {
                // The defaults list all result files, accept every file through the filter and use
                // the two-pass scan.
                DisplayMode = enDisplayFiles.AllResultFiles;
                Filter = x => true;
                ScanByExtension = true;
            }
            /// <summary>
            /// RawDataFiles selects the raw data extension and column set. Every other value scans
            /// result files, and DisplayFile narrows them by file type and by the spike, STA or
            /// unit flag.
            /// </summary>
            public enum enDisplayFiles
            {
                RawDataFiles,
                ResultFilesWithSpikes,
                ResultFilesWithSTAs,
                ResultFilesWithUnits,
                AllResultFiles,
            }

            public enDisplayFiles DisplayMode { get; set; }
            public string InputPath { get; set; }
            public bool SearchInputPathRecursively { get; set; }
            /// <summary>
            /// DisplayFile checks this before the display mode, so a file it rejects never gets a
            /// row. The raw data picker sets it to match GUIDs.
            /// </summary>
            internal Predicate<CmosFileParser.FileInfo> Filter { get; set; }
            /// <summary>
            /// Controls whether the folder is first scanned by file extension only,
            /// with the file details being read in a second pass.
            /// </summary>
            public bool ScanByExtension { get; set; }
        }


        /// <summary>
        /// Lets ShowBusyDialog and CloseBusyDialog call themselves again on the UI thread when they
        /// are invoked from the scan thread.
        /// </summary>
        private delegate void DelegateBusyDialog();

        private DlgBusy dlgBusy;
        /// <summary>
        /// Replaced on every refresh after the old source is cancelled, so a scan left over from an
        /// earlier refresh stops at its next token check. The form also cancels and disposes it on
        /// close.
        /// </summary>
        private CancellationTokenSource scanCancellationTokenSource;

        /// <summary>
        /// Settings has to be assigned before SetColumns, which reads DisplayMode to choose the
        /// data source and columns. Setting the check box raises its CheckedChanged handler, which
        /// writes the same value back. No scan starts here; the Shown event starts the first one.
        /// </summary>
        public DlgOpenFile(OpenFileSettings settings)
        {
            Settings = settings;
            InitializeComponent();
            SetColumns();
            SetInputFolder(settings.InputPath);
            checkBoxRecursive.Checked = settings.SearchInputPathRecursively;
            ShowRawDataLinkControls();
        }

        /// <summary>
        /// Set only by OpenSelectedFile, together with FileInfo and DialogResult.OK, once the user
        /// accepts a file.
        /// </summary>
        public string FileName { get; set; }
        public  CmosFileParser.FileInfo FileInfo { get; private set; }
        public OpenFileSettings Settings { get; private set; }


        /// <summary>
        /// Guards the swap of fileInfos at the end of a scan's first pass.
        /// </summary>
        private readonly object updateSettings = new object();
        /// <summary>
        /// Parsed details per full path. A scan replaces the whole dictionary, and re-reading a
        /// selected file replaces single entries. GetSelectedFile looks up selected rows here.
        /// </summary>
        private Dictionary<string, CmosFileParser.FileInfo> fileInfos = new Dictionary<string, CmosFileParser.FileInfo>();
        /// <summary>
        /// Only one of the two lists is bound to the grid. Which one depends on the display mode
        /// chosen in SetColumns.
        /// </summary>
        private BindingList<ResultFileView> resultFileList = new BindingList<ResultFileView>();
        private BindingList<RawFileView> rawFileList = new BindingList<RawFileView>();
        /// <summary>
        /// Maps a full path to its grid row object, so later detail passes can update or remove
        /// that row. A new instance is created at the start of every scan.
        /// </summary>
        private Dictionary<string, FileViewBase> fileViews;
        /// <summary>
        /// True once the user has dragged a column border. While it is true, OnQueryColWidth stops
        /// stretching the file name column; a grid resize clears it.
        /// </summary>
        private bool manuallyChanged;

        #region File list

        #region Columns

        /// <summary>
        /// Configures the grid once: read-only, single selection, no add-new rows, no row headers
        /// and no column dragging. Rows are grouped by the Directory property into expanded groups.
        /// Record cells are clipped with an ellipsis instead of wrapping. The handlers hooked here
        /// drive selection, double-click opening, sort comparers and the fill width of the file
        /// name column.
        /// </summary>
        void SetColumns()
        {
            gridGroupingControlFiles.TopLevelGroupOptions.ShowCaption = false;
            gridGroupingControlFiles.ActivateCurrentCellBehavior = GridCellActivateAction.None;
            gridGroupingControlFiles.TopLevelGroupOptions.ShowAddNewRecordBeforeDetails = false;
            gridGroupingControlFiles.TopLevelGroupOptions.ShowAddNewRecordAfterDetails = false;
            gridGroupingControlFiles.ChildGroupOptions.IsExpandedInitialValue = true;
            gridGroupingControlFiles.ChildGroupOptions.ShowAddNewRecordBeforeDetails = false;
            gridGroupingControlFiles.ChildGroupOptions.ShowAddNewRecordAfterDetails = false;
            gridGroupingControlFiles.ShowRowHeaders = false;
            gridGroupingControlFiles.TableOptions.ListBoxSelectionMode = SelectionMode.One;
            // Grouping on Directory puts one caption row above the files of each folder;
            // OnQueryCellStyleInfo rewrites that caption text.
            gridGroupingControlFiles.TableDescriptor.GroupedColumns.Add("Directory");
            gridGroupingControlFiles.TableDescriptor.AllowEdit = false;
            gridGroupingControlFiles.QueryCellStyleInfo += OnQueryCellStyleInfo;
            gridGroupingControlFiles.TableControlCurrentCellActivating += OnCurrentCellActivating;
            gridGroupingControlFiles.TableDescriptor.Appearance.AnyCell.VerticalAlignment = GridVerticalAlignment.Middle;
            gridGroupingControlFiles.TableControlCellDoubleClick += OnTableDoubleClick;
            gridGroupingControlFiles.SelectedRecordsChanged += OnSelectedRecordChanged;
            gridGroupingControlFiles.TableControl.Model.QueryColWidth += OnQueryColWidth;
            gridGroupingControlFiles.TableDescriptor.SortedColumns.Changing += OnSortedColumnsChanging;
            gridGroupingControlFiles.TableOptions.AllowDragColumns = false;
            gridGroupingControlFiles.TableDescriptor.Appearance.AnyRecordFieldCell.WrapText = false;
            gridGroupingControlFiles.TableDescriptor.Appearance.AnyRecordFieldCell.Trimming = StringTrimming.EllipsisCharacter;
            gridGroupingControlFiles.TableControlResizingColumns += OnColumnResizing;

            // Raw data mode binds the raw list and its columns; every result mode shares the
            // result list and its columns.
            if (Settings.DisplayMode == OpenFileSettings.enDisplayFiles.RawDataFiles)
            {
                SetRawDataFileColumns();
            }
            else
            {
                SetResultFileColumns();
            }
        }

        private void OnColumnResizing(object sender, GridTableControlResizingColumnsEventArgs e)
        {
            // Only a mouse drag on a column border, which the grid reports as HitTest, switches
            // off automatic stretching. Other resize reasons leave it on.
            if (e.Inner.Reason == GridResizeCellsReason.HitTest)
            {
                manuallyChanged = true;
            }
        }
        
        /// <summary>
        /// When a sort on Size, Duration or Date is added, the matching comparer class is attached,
        /// so those columns are ordered by that comparer rather than by the default comparison. A
        /// comparer that is already set stays in place.
        /// </summary>
        private void OnSortedColumnsChanging(object sender, ListPropertyChangedEventArgs e)
        {
            if (e.Action == ListPropertyChangedType.Add)
            {
                var col = e.Item as SortColumnDescriptor;
                if (col != null)
                {
                    if (col.Name == "Size" && col.Comparer == null)
                    {
                        col.Comparer = new SizeComparer();
                    }
                    else if (col.Name == "Duration" && col.Comparer == null)
                    {
                        col.Comparer = new DurationComparer();
                    }
                    else if (col.Name == "Date" && col.Comparer == null)
                    {
                        col.Comparer = new DateComparer();
                    }
                }
            }
        }

        private void OnQueryColWidth(object sender, GridRowColSizeEventArgs e)
        {
            // Acts only on the column at index 1 plus the number of grouped columns, the first
            // data column, which the column setup makes the file name. With the single Directory
            // grouping that is column 2.
            if (!manuallyChanged && e.Index == 1 + gridGroupingControlFiles.TableDescriptor.GroupedColumns.Count)
            {
                // The width left for the file name is the grid width minus the group indent, minus
                // the scroll bar when one is shown, minus the widths of all later columns. For
                // example, 935 − 20 − 17 − 610 = 288 pixels.
                int totalWidth = gridGroupingControlFiles.Width - gridGroupingControlFiles.TableOptions.IndentWidth;
                if (gridGroupingControlFiles.TableControl.VScroll)
                {
                    totalWidth -= SystemInformation.VerticalScrollBarWidth;
                }

                // GetTotal sums the widths from the column after the file name up to the last
                // visible column, counting the grouped-column offset.
                int width = totalWidth - gridGroupingControlFiles.TableControl.Model.ColWidths.GetTotal(e.Index + 1, gridGroupingControlFiles.TableDescriptor.VisibleColumns.Count + gridGroupingControlFiles.TableDescriptor.GroupedColumns.Count);
                e.Size = width;

                // Just to avoid too much flickering!
                gridGroupingControlFiles.TableDescriptor.Columns["FileName"].Width = width;

                // Marking the event handled makes the grid use e.Size instead of its stored width.
                e.Handled = true;
            }
        }

        private async void OnSelectedRecordChanged(object sender, SelectedRecordsChangedEventArgs e)
        {
            if (e.Action == SelectedRecordsChangedType.SelectionChanged)
            {
                // The lab book comes from the cached details at once. The link line may first have
                // to read the file's structure asynchronously.
                ShowLabBookForSelectedRow();
                await ShowRawDataFileLinkLocation();
            }
        }

        private async void OnTableDoubleClick(object sender, GridTableControlCellClickEventArgs e)
        {
            if (e.Inner.RowIndex > 1) // Ignore header clicks
            {
                // Double-clicking a data row does the same as the accept button, including the raw
                // data link checks and prompts.
                await OpenSelectedFile();
            }
        }

        /// <summary>
        /// Disallows selection of inner cells which is needed for group rows, otherwise the list is wandering around.
        /// </summary>
        private void OnCurrentCellActivating(object sender, GridTableControlCurrentCellActivatingEventArgs e)
        {
            e.Inner.ColIndex = 0;
        }

        private void OnQueryCellStyleInfo(object sender, GridTableCellStyleInfoEventArgs e)
        {
            // Only group caption cells are restyled; record and header cells keep the table
            // appearance.
            if (e.TableCellIdentity.TableCellType == GridTableCellType.GroupCaptionCell &&
                e.TableCellIdentity.GroupedColumn != null)
            {
                if (e.Style.Text != null)
                {
                    // Strips the "Directory: " prefix and makes a single count singular. A caption
                    // ending " 1 Items" becomes " 1 Item", while " 11 Items" stays plural because
                    // the match needs the space before the 1.
                    e.Style.Text = e.Style.Text.Replace("Directory: ", "");
                    if (e.Style.Text.EndsWith(" 1 Items"))
                    {
                        e.Style.Text = e.Style.Text.Replace(" 1 Items", " 1 Item");
                    }
                }
                e.Style.Font.FontStyle = FontStyle.Bold;
                e.Style.Font.Size = 9;
            }
        }

        /// <summary>
        /// Binds the raw data list to the grid. Directory is shown through grouping and
        /// FullFileName serves as the row key, so neither is a visible column. FileName is removed
        /// and inserted at position 0, which makes it the column OnQueryColWidth stretches. The
        /// column names have to match properties of the row class.
        /// </summary>
        private void SetRawDataFileColumns()
        {
            gridGroupingControlFiles.DataSource = rawFileList;
            gridGroupingControlFiles.TableDescriptor.VisibleColumns.Remove("Directory");
            gridGroupingControlFiles.TableDescriptor.VisibleColumns.Remove("FullFileName");
            gridGroupingControlFiles.TableDescriptor.VisibleColumns.Remove("FileName");
            gridGroupingControlFiles.TableDescriptor.VisibleColumns.Insert(0, "FileName");

            gridGroupingControlFiles.TableDescriptor.Columns["FileName"].HeaderText = "File Name";
            gridGroupingControlFiles.TableDescriptor.Columns["FileName"].Width = 370;

            gridGroupingControlFiles.TableDescriptor.Columns["Date"].Width = 100;
            gridGroupingControlFiles.TableDescriptor.Columns["Duration"].Width = 70;
            gridGroupingControlFiles.TableDescriptor.Columns["Events"].Width = 50;
            gridGroupingControlFiles.TableDescriptor.Columns["Size"].Width = 70;
            gridGroupingControlFiles.TableDescriptor.Columns["Version"].Width = 70;

            gridGroupingControlFiles.TableDescriptor.Columns["ChipID"].HeaderText = "Chip ID";
            gridGroupingControlFiles.TableDescriptor.Columns["ChipID"].Width = 70;
            gridGroupingControlFiles.TableDescriptor.Columns["ChipInfo"].HeaderText = "Chip Info";
            gridGroupingControlFiles.TableDescriptor.Columns["ChipInfo"].Width = 70;
        }

        /// <summary>
        /// Same scheme as the raw data columns, with a narrower default file name column and extra
        /// columns for the raw data, spike, STA and unit indicators.
        /// </summary>
        private void SetResultFileColumns()
        {
            gridGroupingControlFiles.DataSource = resultFileList;
            gridGroupingControlFiles.TableDescriptor.VisibleColumns.Remove("Directory");
            gridGroupingControlFiles.TableDescriptor.VisibleColumns.Remove("FullFileName");
            gridGroupingControlFiles.TableDescriptor.VisibleColumns.Remove("FileName");
            gridGroupingControlFiles.TableDescriptor.VisibleColumns.Insert(0, "FileName");

            gridGroupingControlFiles.TableDescriptor.Columns["FileName"].HeaderText = "File Name";
            gridGroupingControlFiles.TableDescriptor.Columns["FileName"].Width = 250;

            gridGroupingControlFiles.TableDescriptor.Columns["Date"].Width = 100;
            gridGroupingControlFiles.TableDescriptor.Columns["Duration"].Width = 70;
            gridGroupingControlFiles.TableDescriptor.Columns["RawData"].HeaderText = "Raw Data";
            gridGroupingControlFiles.TableDescriptor.Columns["RawData"].Width = 40;
            gridGroupingControlFiles.TableDescriptor.Columns["Spikes"].Width = 40;
            gridGroupingControlFiles.TableDescriptor.Columns["STAs"].Width = 40;
            gridGroupingControlFiles.TableDescriptor.Columns["Units"].Width = 40;
            gridGroupingControlFiles.TableDescriptor.Columns["Size"].Width = 70;
            gridGroupingControlFiles.TableDescriptor.Columns["Version"].Width = 70;

            gridGroupingControlFiles.TableDescriptor.Columns["ChipID"].HeaderText = "Chip ID";
            gridGroupingControlFiles.TableDescriptor.Columns["ChipID"].Width = 70;
            gridGroupingControlFiles.TableDescriptor.Columns["ChipInfo"].HeaderText = "Chip Info";
            gridGroupingControlFiles.TableDescriptor.Columns["ChipInfo"].Width = 70;
        }

        private async void OnButtonRefreshClick(object sender, EventArgs e)
        {
            await RefreshFileList();
        }

        private delegate void DelegateFillTable();

        /// <summary>
        /// The new token source must be in place before Task.Run, because the scan reads the field
        /// when it starts. The task is started before the busy dialog because ShowDialog does not
        /// return until the dialog closes. The scan closes it from the background thread, and the
        /// modal loop keeps the UI thread serving the scan's Invoke calls. The await then waits for
        /// the whole scan, including the second pass.
        /// </summary>
        private async Task RefreshFileList()
        {
            CmosFileParser.FileInfo.enFileType type;

            scanCancellationTokenSource?.Cancel();
            scanCancellationTokenSource?.Dispose();
            scanCancellationTokenSource = new CancellationTokenSource();
            var fileExtension = "";
            if (Settings.DisplayMode == OpenFileSettings.enDisplayFiles.RawDataFiles)
            {
                fileExtension = FileExtensions.ControlRawData;
                type = CmosFileParser.FileInfo.enFileType.RawDataFile;
            }
            else
            {
                // Every result mode scans the result files; DisplayFile keeps those that a
                // filtered mode asks for.
                fileExtension = FileExtensions.ToolResults;
                type = CmosFileParser.FileInfo.enFileType.ResultFile;
            }

            var scanner = Task.Run(() => ScanFolderAndPopulateGrid(fileExtension, type));
            ShowBusyDialog();
            await scanner;
        }

        /// <summary>
        /// Runs on a pool thread. Grid-bound lists are only touched through Invoke, and the results
        /// go into a new dictionary, so fileInfos keeps the previous scan until the swap below. The
        /// busy dialog closes once the grid is filled. The second pass then runs with the dialog
        /// gone and updates rows one by one in the swapped dictionary.
        /// </summary>
        private void ScanFolderAndPopulateGrid(string fileExtension, CmosFileParser.FileInfo.enFileType type)
        {
            // The token is taken once. A later refresh that replaces the source cancels this token
            // but does not hand this run the new one.
            var cancelToken = scanCancellationTokenSource.Token;
            Invoke((MethodInvoker)delegate
            {
                rawFileList.Clear();
                resultFileList.Clear();
            });
            var files = new Dictionary<string, CmosFileParser.FileInfo>();
            fileViews = new Dictionary<string, FileViewBase>();
            if (Settings.ScanByExtension)
            {
                ScanInputFolderByExtension(fileExtension, Settings.InputPath, Settings.SearchInputPathRecursively, cancelToken, type, files);
            }
            else
            {
                ScanInputFolder(fileExtension, Settings.InputPath, Settings.SearchInputPathRecursively, cancelToken, files);
            }

            lock (updateSettings)
            {
                fileInfos = files;
                // The count covers every file found, before DisplayFile filters them. BeginInvoke
                // posts the change without making the scan wait for the UI thread.
                EnableFileOpenButton(fileInfos.Count > 0);
            }

            // A cancelled scan keeps its dictionary but builds no rows, so the cleared grid stays
            // empty.
            if (!cancelToken.IsCancellationRequested)
            {
                Populate();
            }

            CloseBusyDialog();

            // In extension mode the first pass only recorded names. This pass reads the details
            // and updates or removes rows that are already shown.
            if (Settings.ScanByExtension)
            {
                ScanInputFolder(fileExtension, Settings.InputPath, Settings.SearchInputPathRecursively, cancelToken, fileInfos);
            }

        }

        /// <summary>
        /// Called on the UI thread from RefreshFileList. The message shows the input path and, when
        /// recursion is on, a note that subdirectories are included.
        /// </summary>
        private void ShowBusyDialog()
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateBusyDialog(ShowBusyDialog));
            }
            else
            {
                var caption = "Scanning Input Folder";
                var text = "CMOS-MEA-Tools is busy searching the input path";
                text += "\n\n" + Settings.InputPath;
                if (Settings.SearchInputPathRecursively)
                {
                    text += "\n(including subdirectories)";
                }

                text += "\n\nfor CMOS-MEA files.";

                // Closes any busy dialog left from an earlier scan before a new one replaces the
                // reference.
                CloseBusyDialog();


                // The dialog gets the current cancellation source, and ShowDialog blocks here
                // until it closes.
                dlgBusy = new DlgBusy(caption, text, scanCancellationTokenSource);
                dlgBusy.ShowDialog();
            }
        }

        private void CloseBusyDialog()
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateBusyDialog(CloseBusyDialog));
            }
            else
            {
                // The IsDisposed check lets this run repeatedly, for example at the end of a scan
                // and again before the next busy dialog, without touching a disposed dialog. Close
                // is only called while the dialog is showing.
                if (dlgBusy != null && !dlgBusy.IsDisposed)
                {
                    if (dlgBusy.IsShowing)
                    {
                        dlgBusy.Close(DialogResult.OK);
                    }
                    dlgBusy.Dispose();
                }
            }
        }

        /// <summary>
        /// Walks the tree depth-first, adding a folder's files before its subfolders and checking
        /// the token before each folder. If listing the subfolders throws, for example for lack of
        /// access, that folder's subtree is skipped and the files already gathered stay.
        /// </summary>
        private void ScanInputFolderByExtension(string fileExtension, string folder, bool recursive, CancellationToken cancelToken, CmosFileParser.FileInfo.enFileType type, Dictionary<string, CmosFileParser.FileInfo> files)
        {
            if (!cancelToken.IsCancellationRequested)
            {
                AddFilenamesInDirectory(fileExtension, type, folder, files);

                if (recursive)
                {
                    try
                    {
                        foreach (var dir in Directory.GetDirectories(folder))
                        {
                            if (!cancelToken.IsCancellationRequested)
                            {
                                ScanInputFolderByExtension(fileExtension, dir, recursive, cancelToken, type, files);
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Records only the path, directory, file name and the given type; no file content is read
        /// here, so detail flags stay at their defaults until the second pass. Any exception ends
        /// this directory's contribution without reporting it.
        /// </summary>
        private static void AddFilenamesInDirectory(string fileExtension, CmosFileParser.FileInfo.enFileType type, string directory, Dictionary<string, CmosFileParser.FileInfo> files)
        {
            try
            {
                foreach (var filename in Directory.GetFiles(directory, "*" + fileExtension))
                {
                    var info = new CmosFileParser.FileInfo
                                { FullPath = filename, Directory = Path.GetDirectoryName(filename), FileName = Path.GetFileName(filename), FileType = type };
                    files.Add(filename, info);

                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Pulls parsed details from the parser's iterator. Each result is applied through Invoke,
        /// which blocks the scan thread until the UI thread has handled it, so dictionaries and
        /// lists change only on the UI thread during this pass.
        /// </summary>
        private void ScanInputFolder(string fileExtension, string folder, bool recursive, CancellationToken cancelToken,
                                     Dictionary<string, CmosFileParser.FileInfo> files)
        {
            var parser = new CmosFileParser();
            foreach (var info in parser.ScanForFilesIteratively(fileExtension, folder, recursive, cancelToken))
            {
                // Checked between items, so a cancelled or closed dialog stops applying results at
                // the next file.
                if (cancelToken.IsCancellationRequested)
                {
                    return;
                }

                Invoke((MethodInvoker)delegate
                {
                // A result without raw data file details loses its row, its view entry and its
                // dictionary entry.
                if (info.RawDataFileDetails == null)
                {
                    FileViewBase view;
                    if (fileViews.TryGetValue(info.FullPath, out view))
                    {
                        if (Settings.DisplayMode == OpenFileSettings.enDisplayFiles.RawDataFiles)
                        {
                            rawFileList.Remove((RawFileView)view);
                        }
                        else
                        {
                            resultFileList.Remove((ResultFileView)view);
                        }
                        fileViews.Remove(info.FullPath);
                    }
                    files.Remove(info.FullPath);
                }
                else
                {
                    // A path found by the first pass gets its new details and a row refresh. In
                    // details-only mode, new paths are added here and get rows later in Populate;
                    // in extension mode, paths the first pass did not list are ignored.
                    if (files.ContainsKey(info.FullPath))
                    {
                        files[info.FullPath] = info;
                        UpdateEntry(info.FullPath);
                    }
                    else if (!Settings.ScanByExtension)
                    {
                        files[info.FullPath] = info;
                    }
                }
                });
            }
        }

        private delegate void DelegateUpdateEntry(string entryKey);

        /// <summary>
        /// Only files with a row are refreshed, so files that DisplayFile hid are skipped. The
        /// details come from fileInfos, so the entry must already be stored there, as
        /// ScanInputFolder does just before the call.
        /// </summary>
        private void UpdateEntry(string entryKey)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateUpdateEntry(UpdateEntry), entryKey);
            }
            else
            {
                if (fileViews.ContainsKey(entryKey))
                {
                    fileViews[entryKey].UpdateForFileInfo(fileInfos[entryKey]);
                }
            }
        }


        private delegate void DelegateEnable(bool enable);

        private void EnableFileOpenButton(bool enable)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateEnable(EnableFileOpenButton), enable);
            }
            else
            {
                buttonOpenFile.Enabled = enable;
            }
        }

        /// <summary>
        /// Creates a row for each file that DisplayFile accepts, adds it to the bound list and keys
        /// it by path in fileViews. Raw rows in details-only mode are filled at once because their
        /// details were already read. Result rows start from the path and get their details from
        /// the second pass or when selected. The lab book and link line are then refreshed for
        /// whatever row is selected.
        /// </summary>
        private void Populate()
        {
            if (this.InvokeRequired)
            {
                Invoke(new DelegateFillTable(Populate));
            }
            else
            {
                foreach (var info in fileInfos.Values)
                {
                    if (DisplayFile(info))
                    {
                        if (Settings.DisplayMode == OpenFileSettings.enDisplayFiles.RawDataFiles)
                        {
                            var view = new RawFileView(info.FullPath);
                            rawFileList.Add(view);
                            fileViews.Add(info.FullPath, view);
                            if (!Settings.ScanByExtension)
                            {
                                fileViews[info.FullPath].UpdateForFileInfo(info);
                            }
                        }
                        else
                        {
                            var view = new ResultFileView(info.FullPath);
                            resultFileList.Add(view);
                            fileViews.Add(info.FullPath, view);
                        }
                    }
                }
                ShowLabBookForSelectedRow();
                ShowRawDataFileLinkLocation();
            }
        }

        private bool DisplayFile(CmosFileParser.FileInfo info)
        {
            // The caller's filter is applied before the mode check, so it can hide files of any
            // type.
            if (!Settings.Filter(info))
            {
                return false;
            }
            
            // For example, in ResultFilesWithSTAs mode a result file whose HasSTAs is false is
            // hidden, and so is any raw data file.
            switch (Settings.DisplayMode)
            {
                case OpenFileSettings.enDisplayFiles.ResultFilesWithSpikes: return info.FileType == CmosFileParser.FileInfo.enFileType.ResultFile && info.HasSpikes;
                case OpenFileSettings.enDisplayFiles.ResultFilesWithSTAs: return info.FileType == CmosFileParser.FileInfo.enFileType.ResultFile && info.HasSTAs;
                case OpenFileSettings.enDisplayFiles.ResultFilesWithUnits: return info.FileType == CmosFileParser.FileInfo.enFileType.ResultFile && info.HasUnits;
                case OpenFileSettings.enDisplayFiles.AllResultFiles: return info.FileType == CmosFileParser.FileInfo.enFileType.ResultFile;
                case OpenFileSettings.enDisplayFiles.RawDataFiles: return info.FileType == CmosFileParser.FileInfo.enFileType.RawDataFile;
            }

            // Reached only for a mode value not listed above.
            throw new ArgumentOutOfRangeException();
        }
      

        #endregion

        #endregion

        #region Folder Selection

        /// <summary>
        /// The browser opens at the current input path. Choosing a folder stores it and rescans;
        /// cancelling leaves the list as it is.
        /// </summary>
        private async void OnButtonSetInputFolderClick(object sender, EventArgs e)
        {
            var dlg = new FolderBrowserDialog();
            dlg.ShowNewFolderButton = false;
            dlg.SelectedPath = Settings.InputPath;
            dlg.Description = "Select a folder containing CMOS-MEA result files.";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                SetInputFolder(dlg.SelectedPath);
                await RefreshFileList();
            }
        }

        private void SetInputFolder(string path)
        {
            // Stored in the caller's settings object, so the chosen folder outlives the dialog.
            Settings.InputPath = path;
            labelInputFolder.Text = Settings.InputPath;
        }

        private void OnCheckBoxRecursiveCheckedChanged(object sender, EventArgs e)
        {
            // Only updates the settings; the choice takes effect at the next refresh.
            Settings.SearchInputPathRecursively = checkBoxRecursive.Checked;
        }

        #endregion

        #region Open

        private async void OnButtonOpenFileClick(object sender, EventArgs e)
        {
            await OpenSelectedFile();
        }

        /// <summary>
        /// With no selection nothing happens. Raw data files are accepted directly. For a result
        /// file, a raw data link whose GUID check fails, or a missing raw data file, asks the user
        /// to confirm; Cancel returns and keeps the dialog open. DialogResult is set before Close
        /// so the caller's ShowDialog returns OK.
        /// </summary>
        private async Task OpenSelectedFile()
        {
            var selected = GetSelectedFile();
            if (selected != null)
            {
                if (selected.FileType == CmosFileParser.FileInfo.enFileType.ResultFile)
                {
                        if (selected.HasRawData)
                        {
                            // The prompt only appears when the GUID check returns false, because
                            // && skips MessageBox.Show otherwise.
                            if (!await CmosFileParser.CheckRawDataLinkGuid(selected.RawDataLinkLocation, selected.RawDataGuid)
                                &&
                                MessageBox.Show("The raw data file at location " + selected.RawDataLinkLocation + " does not match the result file." + Environment.NewLine + Environment.NewLine +
                                    "This might lead to errors when loading the file. Proceed anyway?",
                                    "Raw Data File Mismatch", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                            {
                                return;
                            }
                        }
                        else
                        {
                            var msg = "";
                            // The message says whether a link path is stored but the file is
                            // missing, or no link is set at all.
                            if (!String.IsNullOrEmpty(selected.RawDataLinkLocation))
                            {
                                msg = "Unable to find raw data file at location " + selected.RawDataLinkLocation;
                            }
                            else
                            {
                                msg = "No raw data file set!";
                            }
                            msg += Environment.NewLine + Environment.NewLine;
                            msg += "Some functions in the software will be disabled if the raw data file is missing. Proceed anyway?";

                            if (MessageBox.Show(msg,
                                    "Raw Data File Not Found", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                            {
                                return;
                            }
                        }
                }
                DialogResult = DialogResult.OK;
                FileName = selected.FullPath;
                FileInfo = selected;
                Close();
            }
        }
        #endregion


        private delegate void DelegateFillLabbook(LabBook lb);
        /// <summary>
        /// Called directly or marshalled to the UI thread. A null lab book returns early, leaving
        /// the boxes with the values of the previously shown file.
        /// </summary>
        private void FillLabBook(LabBook lb)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateFillLabbook(FillLabBook), lb);
            }
            else
            {
                if (lb == null)
                {
                    return;
                }

                textBoxStudyID.Text = lb.StudyID;
                textBoxStudyName.Text = lb.StudyName;
                textBoxExperimentID.Text = lb.ExperimentID;
                textBoxMeaID.Text = lb.MeaSN;
                textBoxCellType.Text = lb.CellType;
                textBoxCellAge.Text = lb.CellAge;
                textBoxCompound.Text = lb.Compound;
                textBoxMedium.Text = lb.Medium;
                textBoxInstitution.Text = lb.Institution;
                textBoxDirector.Text = lb.Director;
                textBoxLab.Text = lb.Lab;
                textBoxScientist.Text = lb.Scientist;
                textBoxOperator.Text = lb.Operator;

                var tags = "";
                // Tags are shown one per line, each followed by a newline; for tags A and B the
                // text is "A", newline, "B", newline.
                foreach (var tag in lb.Tags)
                {
                    tags += tag;
                    tags += Environment.NewLine;
                }
                textBoxTags.Text = tags;
                textBoxNotes.Text = lb.Notes;
            }
        }

        /// <summary>
        /// Uses the cached details only and reads nothing from disk.
        /// </summary>
        private void ShowLabBookForSelectedRow()
        {
            var selected = GetSelectedFile();
            if (selected != null)
            {
                FillLabBook(selected.LabBook);
            }
        }

        private async Task ShowRawDataFileLinkLocation()
        {
            var selected = GetSelectedFile();
            if (selected != null)
            {
                // A row known only by name, for example from the extension pass, is parsed now.
                // Its dictionary entry and row are replaced, and the rest of the method uses the
                // fresh details.
                if (!selected.FileStructureAnalyzed)
                {
                    var parser = new CmosFileParser();
                    var data = await parser.GetInfoFromFile(selected.FullPath);
                    fileInfos[selected.FullPath] = data;
                    fileViews[selected.FullPath].UpdateForFileInfo(data);
                    selected = data;
                }

                // A null link path shows the "No Raw Data Location set!" text. When raw data is
                // missing the text turns red, and a stored path gets " [ERROR: File not found!]"
                // appended.
                labelRawDataLinkLocation.Text = selected.RawDataLinkLocation ?? "No Raw Data Location set!";
                if (selected.HasRawData)
                {
                    labelRawDataLinkLocation.ForeColor = Color.Black;
                }
                else
                {
                    labelRawDataLinkLocation.ForeColor = Color.Red;
                    if (!String.IsNullOrEmpty(selected.RawDataLinkLocation))
                    {
                        labelRawDataLinkLocation.Text += " [ERROR: File not found!]";
                    }
                }

                // The select and retry buttons appear only while raw data is missing, so the user
                // can set or recheck the link.
                buttonRefreshRawDataFile.Visible = !selected.HasRawData;
                buttonSelectRawDataFile.Visible = !selected.HasRawData;

            }
        }

        /// <summary>
        /// Uses the first selected record's FullFileName as the key. Returns null when nothing is
        /// selected or the key is not in the current fileInfos, for example after a rescan replaced
        /// the dictionary.
        /// </summary>
        private CmosFileParser.FileInfo GetSelectedFile()
        {
            if (gridGroupingControlFiles.TableModel.Table.SelectedRecords.Count > 0)
            {
                var entryKey = ((FileViewBase)gridGroupingControlFiles.TableModel.Table.SelectedRecords[0].Record.GetData()).FullFileName;
                if (fileInfos.ContainsKey(entryKey))
                {
                    return fileInfos[entryKey];
                }
            }
            return null;
        }

        private void ShowRawDataLinkControls()
        {
            // In raw data mode the listed files are the raw data itself, so the link label pair is
            // hidden.
            var show = Settings.DisplayMode != OpenFileSettings.enDisplayFiles.RawDataFiles;
            labelRawData.Visible = show;
            labelRawDataLinkLocation.Visible = show;
        }

        private async void OnButtonSelectRawDataFileClick(object sender, EventArgs e)
        {
            var selected = GetSelectedFile();
            // Opens a nested picker in raw data mode on the same folder. It uses a details-only
            // scan because the filter needs the GUID and lab book, which are only known once the
            // file has been read. The filter keeps a file whose own GUID equals the selected
            // result's raw data GUID, or a raw data file whose lab book source ID does; && binds
            // tighter than ||.
            var dlg = new DlgOpenFile(new OpenFileSettings()
            {
                DisplayMode = OpenFileSettings.enDisplayFiles.RawDataFiles,
                InputPath = Settings.InputPath, 
                Filter = x => x.FileGuid == selected.RawDataGuid || x.FileType == CmosFileParser.FileInfo.enFileType.RawDataFile && x.LabBook.SourceFileID == selected.RawDataGuid,
                SearchInputPathRecursively = Settings.SearchInputPathRecursively,
                ScanByExtension = false
            });
            dlg.Text = "Select Corresponding Raw Data File";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                var rawDataLinkLocation = dlg.FileName;

                // The lock is released in finally, so a write that throws still frees it after the
                // error message.
                AccessLock.Lock();
                try
                {
                    Writer.AddLinkToExternalAcquisition(selected.FullPath, rawDataLinkLocation);
                }
                catch (Exception x)
                {
                    MessageBox.Show("Error adding the file link!\n\n" + x.Message, "Error adding link", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    AccessLock.Release();
                }

                // Runs whether or not the write succeeded, so the row and link line show what the
                // file now holds.
                await RereadSelectedFile();
            }

        }

        private async void OnButtonRefreshRawDataFileClick(object sender, EventArgs e)
        {
            await RereadSelectedFile();
        }

        /// <summary>
        /// Reads the selected file again, replaces its dictionary entry and its row, and then
        /// redraws the link line from the fresh details.
        /// </summary>
        private async Task RereadSelectedFile()
        {
            var selected = GetSelectedFile();
            var parser = new CmosFileParser();
            var data = await parser.GetInfoFromFile(selected.FullPath);
            fileInfos[selected.FullPath] = data;
            fileViews[selected.FullPath].UpdateForFileInfo(data);

            await ShowRawDataFileLinkLocation();
        }

        /// <summary>
        /// Wired to the Shown event, so the first scan starts when the dialog is first displayed.
        /// </summary>
        private async void OnDlgOpenFileLoad(object sender, EventArgs e)
        {
            await RefreshFileList();
        }

        private void OnGridGroupingControlFilesSizeChanged(object sender, EventArgs e)
        {
            // A resize of the grid brings back automatic stretching of the file name column even
            // after a manual drag; Refresh makes the grid query the widths again.
            manuallyChanged = false; // Reset to initiate recalculation of the column widths
            gridGroupingControlFiles.Refresh();
        }

        private void OnDlgOpenFileFormClosed(object sender, FormClosedEventArgs e)
        {
                // Stops a scan that is still running, such as a second pass, at its next token
                // check; the source is disposed right after.
                scanCancellationTokenSource?.Cancel();
                scanCancellationTokenSource?.Dispose();
        }
    }

}
