/*
 * Lets the user choose an input folder of raw data files and an output folder, mark files for a
 * batch run in a grid grouped by directory, and start or stop that run through events. Scanning
 * happens on a worker task in two passes. A quick pass lists files by extension and fills the grid
 * behind a modal busy dialog, then a detail pass parses each file and updates or removes its row.
 * Per-file state lives in the organizer's FileInfo, keyed by full path, and is mirrored into
 * BatchRawFileView rows held in fileViews. Calls from other threads reach controls through Invoke
 * or BeginInvoke.
 */
using static CMOS_MEA_Tools.BatchAnalysis;
using CMOS_MEA_Tools.Properties;
using Branelor.CMOS.Base;
using Syncfusion.Collections;
using Syncfusion.Grouping;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Grid.Grouping;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace CMOS_MEA_Tools
{
	public class DlgBatchAnalysis : Form
	{
		/// <summary>
		/// Holds the settings and the FileInfo collection keyed by full path; the constructor
		/// subscribes to its operating-state, file-state and progress events.
		/// </summary>
		private readonly BatchAnalysis.Organizer batchOrganizer;
		/// <summary>
		/// Lock taken around replacing the organizer's file set, computing output paths and
		/// counting selected files, which the worker scan and the UI thread both do.
		/// </summary>
		private readonly object updateSettings = new object();
		/// <summary>
		/// Current run state; it decides the progress bar updates, the grey colour of excluded
		/// rows, the start/stop button and whether closing is intercepted.
		/// </summary>
		private volatile enOperatingState state;
		/// <summary>
		/// Set when the user confirms closing during a run; SetOperatingState closes the form once
		/// the state leaves Running and clears this flag.
		/// </summary>
		private volatile bool closeAfterStopping;
		private FormClosingEventArgs formClosingEventArgs;
		/// <summary>
		/// These names serve both as grid column keys and as property names for change
		/// notification, so each must match a property of BatchRawFileView or RawFileView.
		/// </summary>
		private const string columnNameState = "AnalysisState";
		private const string columnNameFileName = "FileName";
		private const string columnNameRecordingDuration = "Duration";
		private const string columnNameFileSize = "Size";
		private const string columnNameDate = "Date";
		private const string columnNameEvents = "Events";
		private const string columnNameVersion = "Version";
		private const string columnNameChipID = "ChipID";
		private const string columnNameChipInfo = "ChipInfo";
		/// <summary>
		/// Recomputed in UpdateStartStopSelectAll as "every known file is selected"; it is also
		/// true when no files are known (0 == 0). It picks the header icon and what a header click
		/// sets.
		/// </summary>
		private bool allSelected;
		/// <summary>
		/// Becomes true after the user drags a column border; while true OnQueryColWidth stops
		/// stretching the file name column, until the grid is resized.
		/// </summary>
		private bool manuallyChanged;
		private DlgBusy dlgBusy;
		/// <summary>
		/// Replaced on every refresh; its token is read by the worker scan and the source itself is
		/// handed to the busy dialog.
		/// </summary>
		private CancellationTokenSource scanCancellationTokenSource;
		/// <summary>
		/// Data source of the grid; rows are added and removed only on the UI thread.
		/// </summary>
		private BindingList<BatchRawFileView> rawFileList = new BindingList<BatchRawFileView>();
		private ImageList stateImages;
		/// <summary>
		/// Full path to grid row, rebuilt by each scan; used to find a row when the organizer
		/// reports a state for a path.
		/// </summary>
		private Dictionary<string, BatchRawFileView> fileViews;

		private IContainer components;
		private Label labelInputLabel;
		private CheckBox checkBoxRecursive;
		private Button buttonSetInputFolder;
		private Button buttonRefresh;
		private Label labelInputFolder;
		private Label labelOutputFolder;
		private Button buttonSetOutputFolder;
		private Label labelOutputLabel;
		private Button buttonStartStop;
		private Panel panel1;
		private TableLayoutPanel tableLayoutPanelMain;
		private TableLayoutPanel tableLayoutPanelStartStopProgress;
		private TableLayoutPanel tableLayoutPanelProgress;
		private TableLayoutPanel tableLayoutPanelOutputFolder;
		private TableLayoutPanel tableLayoutPanelInputFolder;
		private FlowLayoutPanel flowLayoutPanelInputFolderControl;
		private ToolTip toolTip;
		private TextBox textBoxFileNameCore;
		private GridGroupingControl gridGroupingControlFiles;
		private TableLayoutPanel tableLayoutPanelSettings;
		private Label labelFileNameCore;
		private ProgressBar progressBarTotal;
		private Label labelTotalProgress;

		public DlgBatchAnalysis(Organizer batchOrganizer)
		{
			this.batchOrganizer = batchOrganizer;
			batchOrganizer.EvtOperatingStateChanged += OnBatchOrganizerEvtOperatingStateChanged;
			batchOrganizer.EvtFileAnalysisStateChanged += OnBatchOrganizerEvtFileAnalysisStateChanged;
			batchOrganizer.EvtAnalysisProgress += OnBatchOrganizerEvtAnalysisProgress;
			InitializeComponent();
			// Must follow InitializeComponent, since these write to labels and the tool tip
			// created there; they also write the value back into the settings.
			SetInputFolder(batchOrganizer.Settings.InputPath);
			SetOutputFolder(batchOrganizer.Settings.OutputPath);
			checkBoxRecursive.Checked = batchOrganizer.Settings.SearchInputPathRecursively;

			// Image order matters: indices 0 to 4 are what GetFileStateImageIndex returns for
			// Excluded, Selected, InProcess, Complete and Incomplete.
			stateImages = new ImageList();
			stateImages.ImageSize = new Size(24, 24);
			stateImages.ColorDepth = ColorDepth.Depth32Bit;
			stateImages.Images.Add(Resources.CMOS_MEA_Control_excluded);
			stateImages.Images.Add(Resources.CMOS_MEA_Control_play_24);
			stateImages.Images.Add(Resources.CMOS_MEA_Control_process);
			stateImages.Images.Add(Resources.CMOS_MEA_Control_accept);
			stateImages.Images.Add(Resources.CMOS_MEA_Control_exception);

			// Runs after stateImages exists because the cell style handler hooked here hands that
			// list to the grid.
			SetColumns();
		}

		/// <summary>
		/// Raised only by the start/stop button and the close confirmation; the dialog performs no
		/// analysis itself.
		/// </summary>
		public event Action EvtStartBatchAnalysis;
		public event Action EvtStopBatchAnalysis;

		private void OnBatchOrganizerEvtOperatingStateChanged(object sender, Organizer.OperatingStateChangedEventArgs e)
		{
			SetOperatingState(e.State);
		}

		private void OnBatchOrganizerEvtFileAnalysisStateChanged(object sender, Organizer.FileAnalysisStateChangedEventArgs e)
		{
			SetAnalysisState(e.InputPath, e.AnalysisState);
		}

		private delegate void DelegateSetAnalysisState(string filePath, enFileAnalysisState analysisState);

		/// <summary>
		/// Marshals to the UI thread with a blocking Invoke. Paths with no row, such as files
		/// dropped by the detail scan, are ignored.
		/// </summary>
		private void SetAnalysisState(string filePath, enFileAnalysisState analysisState)
		{
			if (InvokeRequired)
			{
				Invoke(new DelegateSetAnalysisState(SetAnalysisState), new object[] { filePath, analysisState });
				return;
			}

			if (fileViews.ContainsKey(filePath))
			{
				// The setter raises a change notice only when the value differs; the repaint then
				// lets OnQueryCellStyleInfo pick the new icon and colour.
				fileViews[filePath].AnalysisState = analysisState;
				//	Why doesn't the data grid update automatically for changes in view data?
				gridGroupingControlFiles.Invalidate();
			}
		}

		private void OnBatchOrganizerEvtAnalysisProgress(object sender, Organizer.AnalysisProgressEventArgs e)
		{
			SetAnalysisProgress(e.TotalProgress);
		}

		private delegate void DelegateSetAnalysisProgress(int totalProgress);

		private void SetAnalysisProgress(int totalProgress)
		{
			if (InvokeRequired)
			{
				Invoke(new DelegateSetAnalysisProgress(SetAnalysisProgress), new object[] { totalProgress });
				return;
			}

			// Ignored unless running, so progress arriving after a stop cannot overwrite the reset
			// to 0. The value must lie within the bar's range, 0 to 100 by default, or the setter
			// throws.
			if (state == enOperatingState.Running)
			{
				progressBarTotal.Value = totalProgress;
			}
		}

		/// <summary>
		/// Index into stateImages; any other state, including Undefined, falls back to 0, the
		/// excluded icon.
		/// </summary>
		private int GetFileStateImageIndex(enFileAnalysisState analysisState)
		{
			switch (analysisState)
			{
				case enFileAnalysisState.Excluded:
					return 0;
				case enFileAnalysisState.Selected:
					return 1;
				case enFileAnalysisState.InProcess:
					return 2;
				case enFileAnalysisState.Complete:
					return 3;
				case enFileAnalysisState.Incomplete:
					return 4;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Excluded rows turn grey only during a run and look like selected rows otherwise; states
		/// not listed keep the window colour.
		/// </summary>
		private Color GetFileStateBackColor(enFileAnalysisState analysisState)
		{
			Color backColor = SystemColors.Window;
			switch (analysisState)
			{
				case enFileAnalysisState.Excluded:
					backColor = ((state == enOperatingState.Running) ? Color.LightGray : SystemColors.Window);
					break;
				case enFileAnalysisState.Selected:
					backColor = SystemColors.Window;
					break;
				case enFileAnalysisState.InProcess:
					backColor = Color.FromArgb(106, 174, 217);
					break;
				case enFileAnalysisState.Complete:
					backColor = Color.LightGreen;
					break;
				case enFileAnalysisState.Incomplete:
					backColor = Color.Red;
					break;
			}
			return backColor;
		}

		/// <summary>
		/// Grouping by Directory and the handlers are set up before binding. Widths and headers
		/// follow the DataSource assignment, whose column descriptors come from the row type's
		/// properties.
		/// </summary>
		private void SetColumns()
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
			gridGroupingControlFiles.TableControlCellClick += OnTableCellClick;
			gridGroupingControlFiles.DataSource = rawFileList;
			// Directory is shown only as the group caption, and FullFileName serves only as the
			// lookup key when a row is clicked.
			gridGroupingControlFiles.TableDescriptor.VisibleColumns.Remove("Directory");
			gridGroupingControlFiles.TableDescriptor.VisibleColumns.Remove("FullFileName");
			// Removing and reinserting moves the name column to the front; the same step below for
			// the state column puts it ahead, giving the order state, name, then the rest.
			gridGroupingControlFiles.TableDescriptor.VisibleColumns.Remove(columnNameFileName);
			gridGroupingControlFiles.TableDescriptor.VisibleColumns.Insert(0, columnNameFileName);
			gridGroupingControlFiles.TableDescriptor.Columns[columnNameFileName].HeaderText = "File Name";
			gridGroupingControlFiles.TableDescriptor.Columns[columnNameFileName].Width = 370;
			gridGroupingControlFiles.TableDescriptor.Columns[columnNameDate].Width = 100;
			gridGroupingControlFiles.TableDescriptor.Columns[columnNameRecordingDuration].Width = 70;
			gridGroupingControlFiles.TableDescriptor.Columns[columnNameEvents].Width = 50;
			gridGroupingControlFiles.TableDescriptor.Columns[columnNameFileSize].Width = 70;
			gridGroupingControlFiles.TableDescriptor.Columns[columnNameVersion].Width = 70;
			gridGroupingControlFiles.TableDescriptor.Columns[columnNameChipID].HeaderText = "Chip ID";
			gridGroupingControlFiles.TableDescriptor.Columns[columnNameChipID].Width = 70;
			gridGroupingControlFiles.TableDescriptor.Columns[columnNameChipInfo].HeaderText = "Chip Info";
			gridGroupingControlFiles.TableDescriptor.Columns[columnNameChipInfo].Width = 70;

			gridGroupingControlFiles.TableDescriptor.Columns[columnNameState].Appearance.AnyRecordFieldCell.CellType = GridCellTypeName.Image.ToString();
			gridGroupingControlFiles.TableDescriptor.Columns[columnNameState].Width = 20;
			gridGroupingControlFiles.TableDescriptor.Columns[columnNameState].AllowSort = false;

			gridGroupingControlFiles.TableDescriptor.VisibleColumns.Remove(columnNameState);
			gridGroupingControlFiles.TableDescriptor.VisibleColumns.Insert(0, columnNameState);
		}

		/// <summary>
		/// A click on a record's state cell toggles that one file; a click on the state column
		/// header sets all files at once.
		/// </summary>
		private void OnTableCellClick(object sender, GridTableControlCellClickEventArgs e)
		{
			GridTableCellStyleInfo gridTableCellStyleInfo = gridGroupingControlFiles.TableControl.GetTableViewStyleInfo(e.Inner.RowIndex, e.Inner.ColIndex);
			if (gridTableCellStyleInfo.TableCellIdentity != null)
			{
				if (gridTableCellStyleInfo.TableCellIdentity.TableCellType == GridTableCellType.RecordFieldCell || gridTableCellStyleInfo.TableCellIdentity.TableCellType == GridTableCellType.AlternateRecordFieldCell)
				{
					if (gridTableCellStyleInfo.TableCellIdentity.Column.Name == columnNameState)
					{
						string fileName = (string)gridTableCellStyleInfo.TableCellIdentity.DisplayElement.GetRecord().GetValue("FullFileName");
						ToggleFileSelection(fileName);
					}
				}
			}

			if (gridTableCellStyleInfo.TableCellIdentity != null && gridTableCellStyleInfo.TableCellIdentity.TableCellType == GridTableCellType.ColumnHeaderCell && gridTableCellStyleInfo.TableCellIdentity.Column.Name == columnNameState)
			{
				// Iterates a copy of the keys so the loop does not run over the live collection it
				// updates values in.
				foreach (string fileName2 in fileViews.Keys.ToList())
				{
					// Example: 3 files with 2 selected gives allSelected false, so all 3 become
					// Selected; clicking again with all 3 selected makes all 3 Excluded.
					enFileAnalysisState analysisState = (allSelected ? enFileAnalysisState.Excluded : enFileAnalysisState.Selected);
					// The detail scan can drop a file from the organizer while its row still
					// exists, hence the check; the row is updated either way.
					if (batchOrganizer.FileInfo.ContainsKey(fileName2))
					{
						batchOrganizer.FileInfo[fileName2].State = analysisState;
					}
					fileViews[fileName2].AnalysisState = analysisState;
				}
				// Recomputes allSelected and the button state so the header icon follows on the
				// next repaint.
				UpdateStartStopSelectAll();
			}
		}

		private void OnColumnResizing(object sender, GridTableControlResizingColumnsEventArgs e)
		{
			if (e.Inner.Reason == GridResizeCellsReason.ManualResize)
			{
				manuallyChanged = true;
			}
		}

		/// <summary>
		/// When a sort is added on the size, duration or date column and no comparer is set yet,
		/// the matching comparer is attached. Other columns, and sorts that already carry a
		/// comparer, keep their default ordering.
		/// </summary>
		private void OnSortedColumnsChanging(object sender, ListPropertyChangedEventArgs e)
		{
			if (e.Action == ListPropertyChangedType.Add)
			{
				SortColumnDescriptor sortColumnDescriptor = e.Item as SortColumnDescriptor;
				if (sortColumnDescriptor != null)
				{
					if (sortColumnDescriptor.Name == columnNameFileSize && sortColumnDescriptor.Comparer == null)
					{
						sortColumnDescriptor.Comparer = new SizeComparer();
						return;
					}
					if (sortColumnDescriptor.Name == columnNameRecordingDuration && sortColumnDescriptor.Comparer == null)
					{
						sortColumnDescriptor.Comparer = new DurationComparer();
						return;
					}
					if (sortColumnDescriptor.Name == columnNameDate && sortColumnDescriptor.Comparer == null)
					{
						sortColumnDescriptor.Comparer = new DateComparer();
						return;
					}
				}
			}
		}

		//	Expand the file column to fill the open space, if present.
		private void OnQueryColWidth(object sender, GridRowColSizeEventArgs e)
		{
			//	Check whether we are not manually changing the column widths and this column is the filename column.
			if (!manuallyChanged && e.Index == 2 + gridGroupingControlFiles.TableDescriptor.GroupedColumns.Count)
			{
				// The free width is the grid width minus the group indent and, when shown, the
				// vertical scroll bar. The name column gets what the other columns leave: e.g. 990
				// free with 540 taken by the rest yields 450. The width is also stored in the
				// descriptor.
				int freeWidth = gridGroupingControlFiles.Width - gridGroupingControlFiles.TableOptions.IndentWidth;
				if (gridGroupingControlFiles.TableControl.VScroll)
				{
					freeWidth -= SystemInformation.VerticalScrollBarWidth;
				}
				int availableNameColumnWidth = freeWidth - gridGroupingControlFiles.TableControl.Model.ColWidths.GetTotal(e.Index + 1, gridGroupingControlFiles.TableDescriptor.VisibleColumns.Count + gridGroupingControlFiles.TableDescriptor.GroupedColumns.Count) - gridGroupingControlFiles.TableControl.Model.ColWidths.GetTotal(2, e.Index - 1);
				e.Size = availableNameColumnWidth;
				gridGroupingControlFiles.TableDescriptor.Columns[columnNameFileName].Width = availableNameColumnWidth;
				e.Handled = true;
			}
		}

		private void OnSelectedRecordChanged(object sender, SelectedRecordsChangedEventArgs e)
		{
			var action = e.Action;
		}

		/// <summary>
		/// Row indices 0 and 1 are skipped; a double-click on any field of a record toggles that
		/// file's selection.
		/// </summary>
		private void OnTableDoubleClick(object sender, GridTableControlCellClickEventArgs e)
		{
			if (e.Inner.RowIndex > 1)
			{
				GridTableCellStyleInfo gridTableCellStyleInfo = gridGroupingControlFiles.TableControl.GetTableViewStyleInfo(e.Inner.RowIndex, e.Inner.ColIndex);
				if (gridTableCellStyleInfo.TableCellIdentity != null)
				{
					if (gridTableCellStyleInfo.TableCellIdentity.TableCellType == GridTableCellType.RecordFieldCell || gridTableCellStyleInfo.TableCellIdentity.TableCellType == GridTableCellType.AlternateRecordFieldCell)
					{
						string fileName = (string)gridTableCellStyleInfo.TableCellIdentity.DisplayElement.GetRecord().GetValue("FullFileName");
						ToggleFileSelection(fileName);
					}
				}
			}
		}

		/// <summary>
		/// Forces activation to column 0 whatever cell was clicked.
		/// </summary>
		private void OnCurrentCellActivating(object sender, GridTableControlCurrentCellActivatingEventArgs e)
		{
			e.Inner.ColIndex = 0;
		}

		/// <summary>
		/// Called for every cell the grid draws. For group captions it strips the "Directory: "
		/// prefix and singularises a count of exactly one, e.g. "... 1 Items" becomes "... 1 Item",
		/// while " 21 Items" does not match.
		/// </summary>
		private void OnQueryCellStyleInfo(object sender, GridTableCellStyleInfoEventArgs e)
		{
			if (e.TableCellIdentity.TableCellType == GridTableCellType.GroupCaptionCell && e.TableCellIdentity.GroupedColumn != null)
			{
				if (e.Style.Text != null)
				{
					e.Style.Text = e.Style.Text.Replace("Directory: ", "");
					if (e.Style.Text.EndsWith(" 1 Items"))
					{
						e.Style.Text = e.Style.Text.Replace(" 1 Items", " 1 Item");
					}
				}
				e.Style.Font.FontStyle = FontStyle.Bold;
				e.Style.Font.Size = 9;
				return;
			}
			// The header of the state column shows an aggregate: the complete icon when all files
			// are selected (also with none known), the selected icon if any file is selected,
			// otherwise the excluded icon.
			if (e.TableCellIdentity.TableCellType == GridTableCellType.ColumnHeaderCell && e.TableCellIdentity.Column.Name == columnNameState)
			{
				e.Style.CellType = GridCellTypeName.Image.ToString();
				e.Style.ImageList = stateImages;
				if (allSelected)
				{
					e.Style.ImageIndex = GetFileStateImageIndex(enFileAnalysisState.Complete);
					return;
				}
				if (rawFileList.Any((BatchRawFileView x) => x.AnalysisState == enFileAnalysisState.Selected))
				{
					e.Style.ImageIndex = GetFileStateImageIndex(enFileAnalysisState.Selected);
					return;
				}
				e.Style.ImageIndex = GetFileStateImageIndex(enFileAnalysisState.Excluded);
				return;
			}
			else
			{
				if ((e.Style.TableCellIdentity.TableCellType == GridTableCellType.RecordFieldCell || e.Style.TableCellIdentity.TableCellType == GridTableCellType.AlternateRecordFieldCell) && e.TableCellIdentity.Column.Name == columnNameState)
				{
					// The state is read from the row's AnalysisState value, so the icon and tip
					// follow the view, not the organizer directly.
					enFileAnalysisState fileAnalysisState = (enFileAnalysisState)e.TableCellIdentity.DisplayElement.ParentRecord.GetValue(columnNameState);
					e.Style.CellType = GridCellTypeName.Image.ToString();
					e.Style.ImageList = stateImages;
					e.Style.ImageIndex = GetFileStateImageIndex(fileAnalysisState);
					e.Style.CellTipText = GetStateToolTip(fileAnalysisState);
				}
				else if ((e.Style.TableCellIdentity.TableCellType == GridTableCellType.RecordFieldCell || e.Style.TableCellIdentity.TableCellType == GridTableCellType.AlternateRecordFieldCell) && e.TableCellIdentity.Column.Name == columnNameFileName)
				{
					string filePath = (string)e.TableCellIdentity.DisplayElement.ParentRecord.GetValue(columnNameFileName);
					e.Style.CellTipText = filePath;
				}
				// Applies the state colour to every field cell in the record, not just the icon
				// column, so the whole row is tinted.
				if (e.Style.TableCellIdentity.TableCellType == GridTableCellType.RecordFieldCell || e.Style.TableCellIdentity.TableCellType == GridTableCellType.AlternateRecordFieldCell)
				{
					enFileAnalysisState analysisState = (enFileAnalysisState)e.TableCellIdentity.DisplayElement.ParentRecord.GetValue(columnNameState);
					e.Style.BackColor = GetFileStateBackColor(analysisState);
				}
				return;
			}
		}

		/// <summary>
		/// Nothing changes on Cancel; on OK the new folder is stored and a full rescan runs.
		/// </summary>
		private async void OnButtonSetInputFolderClick(object sender, EventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			folderBrowserDialog.ShowNewFolderButton = false;
			folderBrowserDialog.SelectedPath = batchOrganizer.Settings.InputPath;
			folderBrowserDialog.Description = "Select a folder containing CMOS-MEA raw data files.";
			if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
			{
				SetInputFolder(folderBrowserDialog.SelectedPath);
				await RefreshFileList();
			}
		}

		private void SetInputFolder(string path)
		{
			batchOrganizer.Settings.InputPath = path;
			labelInputFolder.Text = batchOrganizer.Settings.InputPath;
			toolTip.SetToolTip(labelInputFolder, batchOrganizer.Settings.InputPath);
		}

		private async void OnButtonRefreshClick(object sender, EventArgs e)
		{
			await RefreshFileList();
		}

		//	Run the thread sorting through the local file folders. This will respect the
		//	request to search recursively, and also will close any busy dialog box we have when
		//	it is done processing.
		private async Task RefreshFileList()
		{
			// A new refresh stops the detail pass of an earlier one.
			scanCancellationTokenSource?.Cancel();
			// The new source is created before the task starts, because ScanFolderAndPopulateGrid
			// reads its token first and ShowBusyDialog hands this source to the busy dialog.
			scanCancellationTokenSource?.Dispose();
			scanCancellationTokenSource = new CancellationTokenSource();
			Task task = Task.Run(delegate
			{
				ScanFolderAndPopulateGrid();
			});
			// ShowDialog is modal, so this call returns only once the worker's CloseBusyDialog or
			// the dialog itself closes it. The await then waits for the detail pass, which the
			// worker runs after closing the dialog.
			ShowBusyDialog();
			await task;
			UpdateStartStopSelectAll();
		}

		//	This function runs in an alternate thread. First populate the list with the files
		//	found in the input folder. Once done, populate the grid, close the busy dialog and
		//	read the file details.
		private void ScanFolderAndPopulateGrid()
		{
			// The token is taken once, so a later refresh that replaces the source does not change
			// which token this run checks.
			CancellationToken cancelToken = scanCancellationTokenSource.Token;
			// The bound list must be changed on the UI thread, hence Invoke even for Clear.
			Invoke(new Action(rawFileList.Clear));
			Dictionary<string, CmosFileParser.FileInfo> dictionary = new Dictionary<string, CmosFileParser.FileInfo>();
			fileViews = new Dictionary<string, BatchRawFileView>();
			ScanInputFolderByExtension(batchOrganizer.Settings.InputPath, batchOrganizer.Settings.SearchInputPathRecursively, cancelToken, dictionary);
			// The organizer's file set is replaced even after a cancel, in which case it holds
			// only the files found before cancelling.
			lock (updateSettings)
			{
				batchOrganizer.SetFileInfo(ConvertToBatchFileInfos(dictionary));
			}
			if (!cancelToken.IsCancellationRequested)
			{
				// Hands Populate a separate dictionary rather than the organizer's collection
				// itself.
				Populate(batchOrganizer.FileInfo.ToDictionary((KeyValuePair<string, BatchAnalysis.FileInfo> k) => k.Key, (KeyValuePair<string, BatchAnalysis.FileInfo> v) => v.Value));
			}

			// Closing here, before the slow detail pass, unblocks ShowBusyDialog on the UI thread
			// while row details keep arriving.
			CloseBusyDialog();

			ScanInputFolder(batchOrganizer.Settings.InputPath, batchOrganizer.Settings.SearchInputPathRecursively, cancelToken);
		}

		//	Iteratively scan for specific file extensions.
		private void ScanInputFolderByExtension(string folder, bool recursive, CancellationToken cancelToken, Dictionary<string, CmosFileParser.FileInfo> files)
		{
			// Depth-first: a folder's own files are added before its subfolders. An exception
			// while listing subfolders, e.g. access denied, is swallowed and that folder's subtree
			// is skipped.
			if (!cancelToken.IsCancellationRequested)
			{
				AddFilenamesInDirectory(folder, files);
				if (recursive)
				{
					try
					{
						string[] directories = Directory.GetDirectories(folder);
						foreach (string text in directories)
						{
							if (!cancelToken.IsCancellationRequested)
							{
								ScanInputFolderByExtension(text, recursive: true, cancelToken, files);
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
		/// Each matching file becomes a bare entry with path, folder, name and raw-data type;
		/// details are left for the later detail pass. Any exception ends the listing for this
		/// directory only.
		/// </summary>
		private static void AddFilenamesInDirectory(string directory, Dictionary<string, CmosFileParser.FileInfo> files)
		{
			try
			{
				string[] files2 = Directory.GetFiles(directory, "*" + FileExtensions.ControlRawData);
				foreach (string text in files2)
				{
					CmosFileParser.FileInfo fileInfo = new CmosFileParser.FileInfo();
					fileInfo.FullPath = text;
					fileInfo.Directory = Path.GetDirectoryName(text);
					fileInfo.FileName = Path.GetFileName(text);
					fileInfo.FileType = CmosFileParser.FileInfo.enFileType.RawDataFile;
					files.Add(text, fileInfo);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Walks the same tree with the parser to read file details. Items without details are
		/// removed from both grid and organizer, known items are refreshed, and items found only by
		/// this pass are ignored.
		/// </summary>
		private void ScanInputFolder(string folder, bool recursive, CancellationToken cancelToken)
		{
			CmosFileParser cmosFileParser = new CmosFileParser();
			foreach (CmosFileParser.FileInfo item in cmosFileParser.ScanForFilesIteratively(FileExtensions.ControlRawData, folder, recursive, cancelToken))
			{
				if (cancelToken.IsCancellationRequested)
				{
					break;
				}
				//	Check whether this "file" is really there. If not, remove it from the list of known files.
				if (item.RawDataFileDetails == null)
				{
					// The row is removed first, synchronously on the UI thread, and only then the
					// organizer entry.
					RemoveEntry(item.FullPath);
					batchOrganizer.RemoveFileInfo(item.FullPath);
				}
				//	Update the details of files already in our collection.
				else if (batchOrganizer.FileInfo.ContainsKey(item.FullPath))
				{
					batchOrganizer.UpdateFileInfo(item.FullPath, BatchAnalysis.FileInfo.FromInfo(item));
					UpdateEntry(item.FullPath);
				}
			}
		}

		private delegate void DelegateRemoveEntry(string entryKey);

		private void RemoveEntry(string entryKey)
		{
			if (InvokeRequired)
			{
				Invoke(new DelegateRemoveEntry(RemoveEntry), new object[] { entryKey });
				return;
			}
			BatchRawFileView view;
			if (fileViews.TryGetValue(entryKey, out view))
			{
				rawFileList.Remove(view);
				fileViews.Remove(entryKey);
			}
		}

		private delegate void DelegateUpdateEntry(string entryKey);

		/// <summary>
		/// Uses BeginInvoke so the scan does not wait for the UI; the row is filled from the
		/// organizer's entry as it stands when the queued call runs.
		/// </summary>
		private void UpdateEntry(string entryKey)
		{
			if (InvokeRequired)
			{
				BeginInvoke(new DelegateUpdateEntry(UpdateEntry), new object[] { entryKey });
				return;
			}
			if (fileViews.ContainsKey(entryKey))
			{
				fileViews[entryKey].UpdateForFileInfo(batchOrganizer.FileInfo[entryKey]);
			}
		}

		private delegate void DelegateBusyDialog();

		//  Display the busy dialog which is a graphical stop/busy indicator.
		private void ShowBusyDialog()
		{
			if (InvokeRequired)
			{
				Invoke(new DelegateBusyDialog(ShowBusyDialog));
				return;
			}
			string dialogTitle = "Scanning Input Folder";
			string dialogText = "CMOS-MEA-Tools is busy searching the input path";
			dialogText = dialogText + "\n\n" + batchOrganizer.Settings.InputPath;
			if (batchOrganizer.Settings.SearchInputPathRecursively)
			{
				dialogText += "\n(including subdirectories)";
			}
			dialogText += "\n\nfor CMOS-MEA files for batch analysis.";
			CloseBusyDialog();
			dlgBusy = new DlgBusy(dialogTitle, dialogText, scanCancellationTokenSource);
			dlgBusy.ShowDialog();
		}

		//  Close the busy dialog and remove it from the UI.
		private void CloseBusyDialog()
		{
			// Safe to call twice: a disposed dialog is skipped, and Close is used only while it is
			// showing.
			if (InvokeRequired)
			{
				Invoke(new DelegateBusyDialog(CloseBusyDialog));
				return;
			}
			if (dlgBusy != null && !dlgBusy.IsDisposed)
			{
				if (dlgBusy.IsShowing)
				{
					dlgBusy.Close(DialogResult.OK);
				}
				dlgBusy.Dispose();
			}
		}

		//	Occurs after changes to files selected and every time the output path is changed.
		private void UpdateOutputPaths()
		{
			// Each selected file's result path mirrors its subfolder under the output folder.
			// Example: input In, file In\A\rec.ext, label L gives relative "A/", name "rec-L."
			// plus the results extension, so Out\A\rec-L with that extension. A missing output
			// folder leaves the path empty.
			lock (updateSettings)
			{
				foreach (BatchAnalysis.FileInfo selectedFile in batchOrganizer.GetSelectedFiles())
				{
					selectedFile.OutputPath = "";
					if (Directory.Exists(batchOrganizer.Settings.OutputPath))
					{
						// The trailing "/" makes Uri treat both paths as directories; without it
						// MakeRelativeUri would drop the last folder name. UnescapeDataString
						// turns escapes such as %20 back into characters.
						Uri uri = new Uri(Path.GetDirectoryName(selectedFile.InputPath) + "/");
						Uri baseUri = new Uri(batchOrganizer.Settings.InputPath + "/");
						string relativePath = Uri.UnescapeDataString(baseUri.MakeRelativeUri(uri).ToString());
						string fileName = Path.GetFileNameWithoutExtension(selectedFile.InputPath);
						fileName = fileName + "-" + batchOrganizer.Settings.AnalysisLabel + "." + FileExtensions.ToolResults;
						// Replaces characters invalid in file names, which can come from the
						// user's label, with '_'.
						char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
						foreach (char oldChar in invalidFileNameChars)
						{
							fileName = fileName.Replace(oldChar, '_');
						}
						string text = Path.Combine(batchOrganizer.Settings.OutputPath, relativePath, fileName);
						text = Path.GetFullPath(text);
						selectedFile.OutputPath = text;
					}
				}
			}
		}

		private delegate void DelegatePopulate(Dictionary<string, BatchAnalysis.FileInfo> fileList);

		/// <summary>
		/// Adds one row per file keyed by its input path; the row carries no details until the
		/// detail pass calls UpdateEntry for it.
		/// </summary>
		private void Populate(Dictionary<string, BatchAnalysis.FileInfo> fileList)
		{
			if (InvokeRequired)
			{
				Invoke(new DelegatePopulate(Populate), new object[] { fileList });
				return;
			}
			foreach (BatchAnalysis.FileInfo value in fileList.Values)
			{
				BatchRawFileView batchRawFileView = new BatchRawFileView(value.InputPath);
				rawFileList.Add(batchRawFileView);
				fileViews.Add(value.InputPath, batchRawFileView);
			}
		}

		/// <summary>
		/// Keeps only entries typed as raw data files and converts each to the organizer's
		/// FileInfo, keeping the full path as key.
		/// </summary>
		private static Dictionary<string, BatchAnalysis.FileInfo> ConvertToBatchFileInfos(Dictionary<string, CmosFileParser.FileInfo> files)
		{
			return files.Where((KeyValuePair<string, CmosFileParser.FileInfo> x) => x.Value.FileType == CmosFileParser.FileInfo.enFileType.RawDataFile).ToDictionary((KeyValuePair<string, CmosFileParser.FileInfo> x) => x.Key, (KeyValuePair<string, CmosFileParser.FileInfo> x) => BatchAnalysis.FileInfo.FromInfo(x.Value));
		}

		private void OnButtonSetOutputFolderClick(object sender, EventArgs e)
		{
			FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();
			folderBrowserDialog.ShowNewFolderButton = true;
			folderBrowserDialog.SelectedPath = batchOrganizer.Settings.OutputPath;
			folderBrowserDialog.Description = "Select a folder in which to save results from batch analysis.";
			if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
			{
				SetOutputFolder(folderBrowserDialog.SelectedPath);
				// The start button needs an existing output folder, so its state is recomputed
				// after a change.
				UpdateStartStopSelectAll();
			}
		}

		private void SetOutputFolder(string path)
		{
			batchOrganizer.Settings.OutputPath = path;
			labelOutputFolder.Text = batchOrganizer.Settings.OutputPath;
			toolTip.SetToolTip(labelOutputFolder, batchOrganizer.Settings.OutputPath);
		}

		private void OnCheckBoxRecursiveCheckedChanged(object sender, EventArgs e)
		{
			// Only stored; it takes effect on the next refresh.
			batchOrganizer.Settings.SearchInputPathRecursively = checkBoxRecursive.Checked;
		}

		/// <summary>
		/// Undefined gives an empty tip; a value outside the listed states throws.
		/// </summary>
		private string GetStateToolTip(enFileAnalysisState analysisState)
		{
			switch (analysisState)
			{
				case enFileAnalysisState.Undefined:
					return "";
				case enFileAnalysisState.Selected:
					return "File has been selected for batch analysis.";
				case enFileAnalysisState.Excluded:
					return "File has been excluded from batch analysis.";
				case enFileAnalysisState.InProcess:
					return "File is currently being analyzed.";
				case enFileAnalysisState.Complete:
					return "File has been completely analyzed.";
				case enFileAnalysisState.Incomplete:
					return "Analysis of this file has been stopped.";
				default:
					throw new ArgumentOutOfRangeException("analysisState", analysisState, null);
			}
		}

		private void OnButtonStartStopClick(object sender, EventArgs e)
		{
			// State switches to Running first, disabling input, grid and output controls. The
			// label is then captured and output paths computed before the start event is raised.
			if (state == enOperatingState.Idle)
			{
				SetOperatingState(enOperatingState.Running);
				batchOrganizer.Settings.AnalysisLabel = textBoxFileNameCore.Text;
				UpdateOutputPaths();
				EvtStartBatchAnalysis?.Invoke();
			}
			else if (state == enOperatingState.Running)
			{
				// Stop only raises the event; the dialog returns to idle when the organizer
				// reports a new state.
				EvtStopBatchAnalysis?.Invoke();
			}
		}

		private delegate void DelegateSetState(enOperatingState state);

		private void SetOperatingState(enOperatingState newState)
		{
			if (InvokeRequired)
			{
				Invoke(new DelegateSetState(SetOperatingState), new object[] { newState });
				return;
			}
			// Any state other than Running re-enables the controls and resets the progress bar; a
			// pending close request is carried out first.
			state = newState;
			if (state != enOperatingState.Running && closeAfterStopping)
			{
				closeAfterStopping = false;
				formClosingEventArgs.Cancel = false;
				// Close re-enters OnFormClosing; the state is no longer Running, so that pass does
				// not cancel.
				Close();
			}
			if (state == enOperatingState.Running)
			{
				tableLayoutPanelInputFolder.Enabled = false;
				gridGroupingControlFiles.Enabled = false;
				tableLayoutPanelOutputFolder.Enabled = false;
				buttonStartStop.Image = Resources.CMOS_MEA_Control_stop_24;
				//	Clear the current record selection and associated state.
				gridGroupingControlFiles.Table.SelectedRecords.Clear();
			}
			else
			{
				tableLayoutPanelInputFolder.Enabled = true;
				gridGroupingControlFiles.Enabled = true;
				tableLayoutPanelOutputFolder.Enabled = true;
				buttonStartStop.Image = Resources.CMOS_MEA_Control_play_24;
				progressBarTotal.Value = 0;
			}
			UpdateStartStopSelectAll();
		}

		/// <summary>
		/// Any state other than Excluded, including Complete or Incomplete, becomes Excluded;
		/// Excluded becomes Selected. The row then copies the organizer's state.
		/// </summary>
		private void ToggleFileSelection(string fileName)
		{
			if (batchOrganizer.FileInfo[fileName].State != enFileAnalysisState.Excluded)
			{
				batchOrganizer.FileInfo[fileName].State = enFileAnalysisState.Excluded;
			}
			else
			{
				batchOrganizer.FileInfo[fileName].State = enFileAnalysisState.Selected;
			}
			fileViews[fileName].AnalysisState = batchOrganizer.FileInfo[fileName].State;
			UpdateStartStopSelectAll();
		}

		private delegate void DelegateUpdateStartStopSelectAll();

		//	This function may be called from other threads numerous times. Ensure Control state
		//	is accessed through Invoke.
		private void UpdateStartStopSelectAll()
		{
			if (InvokeRequired)
			{
				Invoke(new DelegateUpdateStartStopSelectAll(UpdateStartStopSelectAll));
				return;
			}
			lock (updateSettings)
			{
				// Example: 4 files with 4 selected and an existing output folder gives active true
				// and allSelected true. With none selected the button is disabled, and it stays
				// disabled in the Disabled state.
				bool active = batchOrganizer.GetSelectedFiles().Count > 0 && Directory.Exists(batchOrganizer.Settings.OutputPath);
				allSelected = (batchOrganizer.FileInfo.Count == batchOrganizer.GetSelectedFiles().Count);
				buttonStartStop.Enabled = active && !(state == enOperatingState.Disabled);
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// During a run the close is always cancelled; on Yes the arguments are kept and a stop
			// is requested, and SetOperatingState closes the form once the run leaves Running.
			if (state == enOperatingState.Running)
			{
				e.Cancel = true;
				const string caption = "Batch Analysis is running!";
				if (MessageBox.Show("Batch analysis is currently running and will be stopped.\n\nDo you wish to proceed and close the application?", caption, MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					formClosingEventArgs = e;
					closeAfterStopping = true;
					EvtStopBatchAnalysis?.Invoke();
				}
			}
			base.OnFormClosing(e);
		}

		/// <summary>
		/// Hooked to Shown, so the first scan starts only once the form is on screen.
		/// </summary>
		private async void OnDlgBatchAnalysisLoad(object sender, EventArgs e)
		{
			await RefreshFileList();
			UpdateStartStopSelectAll();
		}

		private void OnTextBoxFileNameCoreValidated(object sender, EventArgs e)
		{
			// The label is read again when a run starts, so this only keeps the settings current
			// between runs.
			batchOrganizer.Settings.AnalysisLabel = textBoxFileNameCore.Text;
		}

		private void OnGridGroupingControlFilesSizeChanged(object sender, EventArgs e)
		{
			// Clearing the flag lets OnQueryColWidth stretch the name column to the new width on
			// the refresh.
			manuallyChanged = false;
			gridGroupingControlFiles.Refresh();
		}

		private void OnDlgBatchAnalysisFormClosed(object sender, FormClosedEventArgs e)
		{
			try
			{
				// This stops a scan that is still running when the form closes.
				scanCancellationTokenSource?.Cancel();
			}
			catch (Exception)
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Lays out five rows: input folder, the file grid taking the remaining height, the
		/// analysis label, output folder, and start/stop with progress. It also wires the button,
		/// checkbox, text box, grid size, Shown and FormClosed handlers; the checkbox default set
		/// here is overwritten by the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(DlgBatchAnalysis));
			labelInputLabel = new Label();
			checkBoxRecursive = new CheckBox();
			labelInputFolder = new Label();
			labelOutputFolder = new Label();
			labelOutputLabel = new Label();
			panel1 = new Panel();
			gridGroupingControlFiles = new GridGroupingControl();
			buttonSetOutputFolder = new Button();
			labelFileNameCore = new Label();
			textBoxFileNameCore = new TextBox();
			tableLayoutPanelMain = new TableLayoutPanel();
			tableLayoutPanelStartStopProgress = new TableLayoutPanel();
			buttonStartStop = new Button();
			tableLayoutPanelProgress = new TableLayoutPanel();
			tableLayoutPanelOutputFolder = new TableLayoutPanel();
			tableLayoutPanelInputFolder = new TableLayoutPanel();
			buttonSetInputFolder = new Button();
			flowLayoutPanelInputFolderControl = new FlowLayoutPanel();
			buttonRefresh = new Button();
			tableLayoutPanelSettings = new TableLayoutPanel();
			toolTip = new ToolTip(components);
			labelTotalProgress = new Label();
			progressBarTotal = new ProgressBar();
			panel1.SuspendLayout();
			((ISupportInitialize)gridGroupingControlFiles).BeginInit();
			tableLayoutPanelMain.SuspendLayout();
			tableLayoutPanelStartStopProgress.SuspendLayout();
			tableLayoutPanelProgress.SuspendLayout();
			tableLayoutPanelOutputFolder.SuspendLayout();
			tableLayoutPanelInputFolder.SuspendLayout();
			flowLayoutPanelInputFolderControl.SuspendLayout();
			tableLayoutPanelSettings.SuspendLayout();
			SuspendLayout();
			//
			// labelInputLabel
			//
			labelInputLabel.AutoSize = true;
			labelInputLabel.Dock = DockStyle.Fill;
			labelInputLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			labelInputLabel.Location = new Point(3, 0);
			labelInputLabel.Name = "labelInputLabel";
			labelInputLabel.Size = new Size(110, 44);
			labelInputLabel.TabIndex = 5;
			labelInputLabel.Text = "Input Path:";
			labelInputLabel.TextAlign = ContentAlignment.MiddleRight;
			//
			// checkBoxRecursive
			//
			checkBoxRecursive.Anchor = AnchorStyles.None;
			checkBoxRecursive.AutoSize = true;
			checkBoxRecursive.Checked = true;
			checkBoxRecursive.CheckState = CheckState.Checked;
			checkBoxRecursive.Location = new Point(44, 12);
			checkBoxRecursive.Name = "checkBoxRecursive";
			checkBoxRecursive.Size = new Size(113, 17);
			checkBoxRecursive.TabIndex = 7;
			checkBoxRecursive.Text = "Search recursively";
			toolTip.SetToolTip(checkBoxRecursive, "Define whether to search the input folder recursively.");
			checkBoxRecursive.UseVisualStyleBackColor = true;
			checkBoxRecursive.CheckedChanged += OnCheckBoxRecursiveCheckedChanged;
			//
			// labelInputFolder
			//
			labelInputFolder.BackColor = SystemColors.Control;
			labelInputFolder.Dock = DockStyle.Fill;
			labelInputFolder.Location = new Point(169, 0);
			labelInputFolder.Name = "labelInputFolder";
			labelInputFolder.Size = new Size(655, 44);
			labelInputFolder.TabIndex = 11;
			labelInputFolder.Text = "C:\\";
			labelInputFolder.TextAlign = ContentAlignment.MiddleLeft;
			//
			// labelOutputFolder
			//
			labelOutputFolder.BackColor = SystemColors.Control;
			labelOutputFolder.Dock = DockStyle.Fill;
			labelOutputFolder.Location = new Point(169, 0);
			labelOutputFolder.Name = "labelOutputFolder";
			labelOutputFolder.Size = new Size(855, 47);
			labelOutputFolder.TabIndex = 17;
			labelOutputFolder.Text = "C:\\";
			labelOutputFolder.TextAlign = ContentAlignment.MiddleLeft;
			//
			// labelOutputLabel
			//
			labelOutputLabel.AutoSize = true;
			labelOutputLabel.Dock = DockStyle.Fill;
			labelOutputLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
			labelOutputLabel.Location = new Point(3, 0);
			labelOutputLabel.Name = "labelOutputLabel";
			labelOutputLabel.Size = new Size(110, 47);
			labelOutputLabel.TabIndex = 15;
			labelOutputLabel.Text = "Output Path:";
			labelOutputLabel.TextAlign = ContentAlignment.MiddleRight;
			//
			// panel1
			//
			panel1.BackColor = SystemColors.Control;
			panel1.Controls.Add(gridGroupingControlFiles);
			panel1.Dock = DockStyle.Fill;
			panel1.Location = new Point(3, 53);
			panel1.Name = "panel1";
			panel1.Size = new Size(1027, 418);
			panel1.TabIndex = 21;
			//
			// gridGroupingControlFiles
			//
			gridGroupingControlFiles.AlphaBlendSelectionColor = Color.FromArgb(64, 0, 120, 215);
			gridGroupingControlFiles.BackColor = SystemColors.Window;
			gridGroupingControlFiles.Dock = DockStyle.Fill;
			gridGroupingControlFiles.Location = new Point(0, 0);
			gridGroupingControlFiles.Name = "gridGroupingControlFiles";
			gridGroupingControlFiles.ShowCurrentCellBorderBehavior = GridShowCurrentCellBorder.GrayWhenLostFocus;
			gridGroupingControlFiles.Size = new Size(1027, 418);
			gridGroupingControlFiles.TabIndex = 0;
			gridGroupingControlFiles.Text = "gridGroupingControl1";
			gridGroupingControlFiles.UseRightToLeftCompatibleTextBox = true;
			gridGroupingControlFiles.VersionInfo = "15.4460.0.17";
			gridGroupingControlFiles.SizeChanged += OnGridGroupingControlFilesSizeChanged;
			//
			// buttonSetOutputFolder
			//
			buttonSetOutputFolder.Anchor = AnchorStyles.Left;
			buttonSetOutputFolder.Image = Resources.CMOS_MEA_Control_open_file;
			buttonSetOutputFolder.Location = new Point(119, 6);
			buttonSetOutputFolder.Name = "buttonSetOutputFolder";
			buttonSetOutputFolder.Size = new Size(35, 35);
			buttonSetOutputFolder.TabIndex = 16;
			toolTip.SetToolTip(buttonSetOutputFolder, "Change the folder in which to save results from batch analysis.");
			buttonSetOutputFolder.UseVisualStyleBackColor = true;
			buttonSetOutputFolder.Click += OnButtonSetOutputFolderClick;
			//
			// labelFileNameCore
			//
			labelFileNameCore.Location = new Point(3, 0);
			labelFileNameCore.Name = "labelFileNameCore";
			labelFileNameCore.Size = new Size(110, 47);
			labelFileNameCore.TabIndex = 0;
			labelFileNameCore.Text = "Analysis Label:";
			labelFileNameCore.TextAlign = ContentAlignment.MiddleRight;
			//
			// textBoxFileNameCore
			//
			textBoxFileNameCore.Anchor = AnchorStyles.Left;
			textBoxFileNameCore.Location = new Point(119, 13);
			textBoxFileNameCore.Name = "textBoxFileNameCore";
			textBoxFileNameCore.Size = new Size(190, 20);
			textBoxFileNameCore.TabIndex = 1;
			textBoxFileNameCore.Validated += OnTextBoxFileNameCoreValidated;
			//
			// tableLayoutPanelMain
			//
			tableLayoutPanelMain.ColumnCount = 1;
			tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			tableLayoutPanelMain.Controls.Add(panel1, 0, 1);
			tableLayoutPanelMain.Controls.Add(tableLayoutPanelStartStopProgress, 0, 4);
			tableLayoutPanelMain.Controls.Add(tableLayoutPanelOutputFolder, 0, 3);
			tableLayoutPanelMain.Controls.Add(tableLayoutPanelInputFolder, 0, 0);
			tableLayoutPanelMain.Controls.Add(tableLayoutPanelSettings, 0, 2);
			tableLayoutPanelMain.Dock = DockStyle.Fill;
			tableLayoutPanelMain.Location = new Point(0, 0);
			tableLayoutPanelMain.Name = "tableLayoutPanelMain";
			tableLayoutPanelMain.RowCount = 5;
			tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
			tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 53F));
			tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 53F));
			tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 61F));
			tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
			tableLayoutPanelMain.Size = new Size(1033, 641);
			tableLayoutPanelMain.TabIndex = 21;
			//
			// tableLayoutPanelStartStopProgress
			//
			tableLayoutPanelStartStopProgress.ColumnCount = 2;
			tableLayoutPanelStartStopProgress.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80F));
			tableLayoutPanelStartStopProgress.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			tableLayoutPanelStartStopProgress.Controls.Add(buttonStartStop, 0, 0);
			tableLayoutPanelStartStopProgress.Controls.Add(tableLayoutPanelProgress, 1, 0);
			tableLayoutPanelStartStopProgress.Dock = DockStyle.Fill;
			tableLayoutPanelStartStopProgress.Location = new Point(3, 583);
			tableLayoutPanelStartStopProgress.Name = "tableLayoutPanelStartStopProgress";
			tableLayoutPanelStartStopProgress.RowCount = 1;
			tableLayoutPanelStartStopProgress.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			tableLayoutPanelStartStopProgress.Size = new Size(1027, 55);
			tableLayoutPanelStartStopProgress.TabIndex = 22;
			//
			// buttonStartStop
			//
			buttonStartStop.Image = Resources.CMOS_MEA_Control_play_24;
			buttonStartStop.Location = new Point(3, 3);
			buttonStartStop.Name = "buttonStartStop";
			buttonStartStop.Size = new Size(74, 49);
			buttonStartStop.TabIndex = 18;
			toolTip.SetToolTip(buttonStartStop, "Start or stop file processing.");
			buttonStartStop.UseVisualStyleBackColor = true;
			buttonStartStop.Click += OnButtonStartStopClick;
			//
			// tableLayoutPanelProgress
			//
			tableLayoutPanelProgress.Anchor = AnchorStyles.None;
			tableLayoutPanelProgress.ColumnCount = 2;
			tableLayoutPanelProgress.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 88F));
			tableLayoutPanelProgress.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			tableLayoutPanelProgress.Controls.Add(labelTotalProgress, 0, 0);
			tableLayoutPanelProgress.Controls.Add(progressBarTotal, 1, 0);
			tableLayoutPanelProgress.Location = new Point(83, 18);
			tableLayoutPanelProgress.Name = "tableLayoutPanelProgress";
			tableLayoutPanelProgress.RowCount = 1;
			tableLayoutPanelProgress.RowStyles.Add(new RowStyle(SizeType.Percent, 24.4898F));
			tableLayoutPanelProgress.Size = new Size(941, 18);
			tableLayoutPanelProgress.TabIndex = 19;
			//
			// tableLayoutPanelOutputFolder
			//
			tableLayoutPanelOutputFolder.ColumnCount = 3;
			tableLayoutPanelOutputFolder.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 116F));
			tableLayoutPanelOutputFolder.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50F));
			tableLayoutPanelOutputFolder.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			tableLayoutPanelOutputFolder.Controls.Add(buttonSetOutputFolder, 1, 0);
			tableLayoutPanelOutputFolder.Controls.Add(labelOutputLabel, 0, 0);
			tableLayoutPanelOutputFolder.Controls.Add(labelOutputFolder, 2, 0);
			tableLayoutPanelOutputFolder.Dock = DockStyle.Fill;
			tableLayoutPanelOutputFolder.Location = new Point(3, 530);
			tableLayoutPanelOutputFolder.Name = "tableLayoutPanelOutputFolder";
			tableLayoutPanelOutputFolder.RowCount = 1;
			tableLayoutPanelOutputFolder.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			tableLayoutPanelOutputFolder.Size = new Size(1027, 47);
			tableLayoutPanelOutputFolder.TabIndex = 24;
			//
			// tableLayoutPanelInputFolder
			//
			tableLayoutPanelInputFolder.ColumnCount = 4;
			tableLayoutPanelInputFolder.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 116F));
			tableLayoutPanelInputFolder.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 50F));
			tableLayoutPanelInputFolder.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			tableLayoutPanelInputFolder.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200F));
			tableLayoutPanelInputFolder.Controls.Add(buttonSetInputFolder, 1, 0);
			tableLayoutPanelInputFolder.Controls.Add(labelInputLabel, 0, 0);
			tableLayoutPanelInputFolder.Controls.Add(labelInputFolder, 2, 0);
			tableLayoutPanelInputFolder.Controls.Add(flowLayoutPanelInputFolderControl, 3, 0);
			tableLayoutPanelInputFolder.Dock = DockStyle.Fill;
			tableLayoutPanelInputFolder.Location = new Point(3, 3);
			tableLayoutPanelInputFolder.Name = "tableLayoutPanelInputFolder";
			tableLayoutPanelInputFolder.RowCount = 1;
			tableLayoutPanelInputFolder.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			tableLayoutPanelInputFolder.Size = new Size(1027, 44);
			tableLayoutPanelInputFolder.TabIndex = 25;
			//
			// buttonSetInputFolder
			//
			buttonSetInputFolder.Anchor = AnchorStyles.Left;
			buttonSetInputFolder.Image = Resources.CMOS_MEA_Control_open_file;
			buttonSetInputFolder.Location = new Point(119, 4);
			buttonSetInputFolder.Name = "buttonSetInputFolder";
			buttonSetInputFolder.Size = new Size(35, 35);
			buttonSetInputFolder.TabIndex = 9;
			toolTip.SetToolTip(buttonSetInputFolder, "Change the folder containing input files for batch analysis.");
			buttonSetInputFolder.UseVisualStyleBackColor = true;
			buttonSetInputFolder.Click += OnButtonSetInputFolderClick;
			//
			// flowLayoutPanelInputFolderControl
			//
			flowLayoutPanelInputFolderControl.Controls.Add(buttonRefresh);
			flowLayoutPanelInputFolderControl.Controls.Add(checkBoxRecursive);
			flowLayoutPanelInputFolderControl.Dock = DockStyle.Fill;
			flowLayoutPanelInputFolderControl.Location = new Point(830, 3);
			flowLayoutPanelInputFolderControl.Name = "flowLayoutPanelInputFolderControl";
			flowLayoutPanelInputFolderControl.Size = new Size(194, 38);
			flowLayoutPanelInputFolderControl.TabIndex = 12;
			//
			// buttonRefresh
			//
			buttonRefresh.Image = Resources.CMOS_MEA_Control_refresh;
			buttonRefresh.Location = new Point(3, 3);
			buttonRefresh.Name = "buttonRefresh";
			buttonRefresh.Size = new Size(35, 35);
			buttonRefresh.TabIndex = 10;
			toolTip.SetToolTip(buttonRefresh, "Scan input folder and reload the file list.");
			buttonRefresh.UseVisualStyleBackColor = true;
			buttonRefresh.Click += OnButtonRefreshClick;
			//
			// tableLayoutPanelSettings
			//
			tableLayoutPanelSettings.AutoSize = true;
			tableLayoutPanelSettings.ColumnCount = 2;
			tableLayoutPanelSettings.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 116F));
			tableLayoutPanelSettings.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 911F));
			tableLayoutPanelSettings.Controls.Add(labelFileNameCore, 0, 0);
			tableLayoutPanelSettings.Controls.Add(textBoxFileNameCore, 1, 0);
			tableLayoutPanelSettings.Dock = DockStyle.Fill;
			tableLayoutPanelSettings.Location = new Point(3, 477);
			tableLayoutPanelSettings.Name = "tableLayoutPanelSettings";
			tableLayoutPanelSettings.RowCount = 1;
			tableLayoutPanelSettings.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			tableLayoutPanelSettings.Size = new Size(1027, 47);
			tableLayoutPanelSettings.TabIndex = 27;
			//
			// labelTotalProgress
			//
			labelTotalProgress.AutoSize = true;
			labelTotalProgress.Dock = DockStyle.Fill;
			labelTotalProgress.Location = new Point(3, 0);
			labelTotalProgress.Name = "labelTotalProgress";
			labelTotalProgress.Size = new Size(82, 18);
			labelTotalProgress.TabIndex = 1;
			labelTotalProgress.Text = "Total Progress:";
			labelTotalProgress.TextAlign = ContentAlignment.MiddleRight;
			//
			// progressBarTotal
			//
			progressBarTotal.Dock = DockStyle.Top;
			progressBarTotal.Location = new Point(91, 3);
			progressBarTotal.Name = "progressBarTotal";
			progressBarTotal.Size = new Size(847, 12);
			progressBarTotal.TabIndex = 20;
			//
			// DlgBatchAnalysis
			//
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(1033, 641);
			Controls.Add(tableLayoutPanelMain);
			Icon = ((Icon)(resources.GetObject("$this.Icon")));
			MaximizeBox = false;
			MinimizeBox = false;
			MinimumSize = new Size(690, 360);
			Name = "DlgBatchAnalysis";
			StartPosition = FormStartPosition.CenterParent;
			Text = "Batch Analysis";
			FormClosed += OnDlgBatchAnalysisFormClosed;
			Shown += OnDlgBatchAnalysisLoad;
			panel1.ResumeLayout(false);
			((ISupportInitialize)gridGroupingControlFiles).EndInit();
			tableLayoutPanelMain.ResumeLayout(false);
			tableLayoutPanelMain.PerformLayout();
			tableLayoutPanelStartStopProgress.ResumeLayout(false);
			tableLayoutPanelProgress.ResumeLayout(false);
			tableLayoutPanelProgress.PerformLayout();
			tableLayoutPanelOutputFolder.ResumeLayout(false);
			tableLayoutPanelOutputFolder.PerformLayout();
			tableLayoutPanelInputFolder.ResumeLayout(false);
			tableLayoutPanelInputFolder.PerformLayout();
			flowLayoutPanelInputFolderControl.ResumeLayout(false);
			flowLayoutPanelInputFolderControl.PerformLayout();
			tableLayoutPanelSettings.ResumeLayout(false);
			tableLayoutPanelSettings.PerformLayout();
			ResumeLayout(false);
		}

		/// <summary>
		/// A grid row for one file, adding the analysis state to the file view fields.
		/// </summary>
		private class BatchRawFileView : RawFileView
		{
			private enFileAnalysisState analysisState;

			public enFileAnalysisState AnalysisState
			{
				get
				{
					return analysisState;
				}
				set
				{
					// Raises a change notice only when the value differs, using the column name,
					// which equals this property's name.
					if (analysisState != value)
					{
						analysisState = value;
						OnPropertyChanged(columnNameState);
					}
				}
			}

			public BatchRawFileView(string fileName) : base(fileName)
			{
			}

			/// <summary>
			/// Copies the state and formats date, duration, size and chip fields from the file's
			/// details with the FileViewBase helpers.
			/// </summary>
			public void UpdateForFileInfo(BatchAnalysis.FileInfo fileInfo)
			{
				AnalysisState = fileInfo.State;
				Date = FileViewBase.DateTimeToString(fileInfo.Details.DateTime);
				Duration = FileViewBase.DurationToString(fileInfo.Details.Duration);
				Events = fileInfo.Details.HasEventData;
				Size = FileViewBase.BytesToString(fileInfo.Details.FileSize);
				Version = fileInfo.Details.SoftwareVersion;
				ChipID = fileInfo.Details.ChipSerial;
				ChipInfo = fileInfo.Details.ChipInfo;
			}
		}
	}
}
