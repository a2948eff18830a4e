// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): the grid grouping
// control, a grid over a list of objects with rows grouped by columns, written from the callers in
// 001_CMOSMEATools only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Syncfusion.ComponentModel;
using Syncfusion.Grouping;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    /// <summary>
    /// Handles QueryCellStyleInfo.
    /// </summary>
    public delegate void GridTableCellStyleInfoEventHandler(object sender, GridTableCellStyleInfoEventArgs e);

    /// <summary>
    /// Handles TableControlCellClick and TableControlCellDoubleClick.
    /// </summary>
    public delegate void GridTableControlCellClickEventHandler(object sender, GridTableControlCellClickEventArgs e);

    /// <summary>
    /// Handles TableControlCurrentCellActivating.
    /// </summary>
    public delegate void GridTableControlCurrentCellActivatingEventHandler(object sender, GridTableControlCurrentCellActivatingEventArgs e);

    /// <summary>
    /// Handles TableControlResizingColumns.
    /// </summary>
    public delegate void GridTableControlResizingColumnsEventHandler(object sender, GridTableControlResizingColumnsEventArgs e);

    /// <summary>
    /// Handles SelectedRecordsChanged.
    /// </summary>
    public delegate void SelectedRecordsChangedEventHandler(object sender, SelectedRecordsChangedEventArgs e);

    /// <summary>
    /// A read-only grid over the objects of a list (the DataSource): one record per object, one
    /// column per public property, records grouped by the grouped columns under caption rows
    /// ("Directory: C:\data - 3 Items") and sorted within their group by the sorted columns (a
    /// click on a header sorts by it). Changes of a bound IBindingList, also from other threads,
    /// are shown on the UI thread.
    /// </summary>
    public class GridGroupingControl : Control, ISupportInitialize
    {
        private readonly object updateLock = new object();
        private readonly int uiThreadId;
        private readonly GridTable table;
        private readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();
        private object dataSource;
        private IBindingList boundList;
        private PropertyDescriptorCollection fields = PropertyDescriptorCollection.Empty;
        private List<GridColumnDescriptor> shownColumns = new List<GridColumnDescriptor>();
        private Color alphaBlendSelectionColor = Color.FromArgb(64, SystemColors.Highlight);
        private bool initializing;
        private bool columnsDirty = true;
        private bool rowsDirty = true;
        private bool updateScheduled;
        private bool widthLayoutScheduled;
        private bool syncingSelection;
        private int selectionBatchDepth;
        private bool selectionChangedInBatch;

        /// <summary>
        /// Creates an empty grid.
        /// </summary>
        public GridGroupingControl()
        {
            uiThreadId = Thread.CurrentThread.ManagedThreadId;
            table = new GridTable();
            table.SelectedRecords.ClearRequested += OnClearSelectedRecordsRequested;
            TableModel = new GridTableModel(table);
            TableDescriptor = new GridTableDescriptor(OnDescriptorChanged);
            TableOptions = new GridTableOptions(OnTableOptionsChanged);
            TopLevelGroupOptions = new GridGroupOptions(() => RequestUpdate(false, true));
            ChildGroupOptions = new GridGroupOptions(() => RequestUpdate(false, true));
            TableControl = new GridTableControl(this);
            TableControl.Dock = DockStyle.Fill;
            TableControl.BackgroundColor = BackColor;
            Controls.Add(TableControl);
        }

        /// <summary>
        /// Raised for each cell before it is drawn or handed out by GetTableViewStyleInfo;
        /// handlers change its style.
        /// </summary>
        public event GridTableCellStyleInfoEventHandler QueryCellStyleInfo;

        /// <summary>
        /// Raised when a cell (or header) is clicked.
        /// </summary>
        public event GridTableControlCellClickEventHandler TableControlCellClick;

        /// <summary>
        /// Raised when a cell (or header) is double-clicked.
        /// </summary>
        public event GridTableControlCellClickEventHandler TableControlCellDoubleClick;

        /// <summary>
        /// Raised when a press on a record cell is about to make it current.
        /// </summary>
        public event GridTableControlCurrentCellActivatingEventHandler TableControlCurrentCellActivating;

        /// <summary>
        /// Raised when the user resizes a column: once as HitTest and once as ManualResize.
        /// </summary>
        public event GridTableControlResizingColumnsEventHandler TableControlResizingColumns;

        /// <summary>
        /// Raised when the selected records change.
        /// </summary>
        public event SelectedRecordsChangedEventHandler SelectedRecordsChanged;

        /// <summary>
        /// The list of objects shown, usually a BindingList (whose changes the grid follows).
        /// Setting it makes one column per property and shows them all.
        /// </summary>
        public object DataSource
        {
            get { return dataSource; }
            set
            {
                if (boundList != null)
                {
                    boundList.ListChanged -= OnListChanged;
                }
                dataSource = value;
                boundList = value as IBindingList;
                if (boundList != null)
                {
                    boundList.ListChanged += OnListChanged;
                }
                fields = ItemProperties.Of(value);
                table.Reset();
                TableDescriptor.SetFields(fields);
                RequestUpdate(true, true);
            }
        }

        /// <summary>
        /// The columns, grouping, sorting and cell looks of the table.
        /// </summary>
        public GridTableDescriptor TableDescriptor { get; }

        /// <summary>
        /// Table-wide behaviour (selection mode, indent width).
        /// </summary>
        public GridTableOptions TableOptions { get; }

        /// <summary>
        /// How the table as a whole is shown.
        /// </summary>
        public GridGroupOptions TopLevelGroupOptions { get; }

        /// <summary>
        /// How the groups are shown (captions, initial expansion).
        /// </summary>
        public GridGroupOptions ChildGroupOptions { get; }

        /// <summary>
        /// When a clicked cell is activated; the grid is read-only, so the value is kept only.
        /// </summary>
        public GridCellActivateAction ActivateCurrentCellBehavior { get; set; }

        /// <summary>
        /// Whether a header column is shown left of the rows.
        /// </summary>
        public bool ShowRowHeaders
        {
            get { return TableControl.RowHeadersVisible; }
            set
            {
                TableControl.RowHeadersVisible = value;
                RequestWidthLayout();
            }
        }

        /// <summary>
        /// The colour laid over selected rows; its alpha sets how much of the cell colour shows through.
        /// </summary>
        public Color AlphaBlendSelectionColor
        {
            get { return alphaBlendSelectionColor; }
            set
            {
                alphaBlendSelectionColor = value;
                TableControl.Invalidate();
            }
        }

        /// <summary>
        /// How the current cell's border is shown; the grid shows selected rows only, so the value is kept only.
        /// </summary>
        public GridShowCurrentCellBorder ShowCurrentCellBorderBehavior { get; set; }

        /// <summary>
        /// Which text box cell editors use; the grid never edits, so the value is kept only.
        /// </summary>
        public bool UseRightToLeftCompatibleTextBox { get; set; }

        /// <summary>
        /// The library version the form was designed with; kept only.
        /// </summary>
        public string VersionInfo { get; set; }

        /// <summary>
        /// The scrolling table that shows the rows.
        /// </summary>
        public GridTableControl TableControl { get; }

        /// <summary>
        /// The records, rows and selection.
        /// </summary>
        public GridTable Table
        {
            get { return table; }
        }

        /// <summary>
        /// The table model (same table as <see cref="Table"/>).
        /// </summary>
        public GridTableModel TableModel { get; }

        /// <summary>
        /// Holds back the layout while the designer sets properties.
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
            initializing = true;
        }

        /// <summary>
        /// Lays out what the designer set.
        /// </summary>
        void ISupportInitialize.EndInit()
        {
            initializing = false;
            RequestUpdate(false, false);
        }

        /// <summary>
        /// Brings the rows and columns up to date, refits the column widths (QueryColWidth) and repaints.
        /// </summary>
        public override void Refresh()
        {
            if (IsOnUiThread)
            {
                PerformUpdate();
            }
            base.Refresh();
        }

        /// <summary>
        /// Text of a field value as a cell shows it.
        /// </summary>
        internal static string FormatValue(object value)
        {
            if (value == null)
            {
                return "";
            }
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
        }

        /// <summary>
        /// The number of indent columns (one per grouped column).
        /// </summary>
        internal int IndentColumnCount { get; private set; }

        /// <summary>
        /// True while the grid itself sets column widths.
        /// </summary>
        internal bool SettingWidths { get; private set; }

        /// <summary>
        /// The number of grid columns: row header, indents and visible columns.
        /// </summary>
        internal int ColumnCount()
        {
            return 1 + TableDescriptor.GroupedColumns.Count + TableDescriptor.VisibleColumns.Count;
        }

        /// <summary>
        /// The width of grid column <paramref name="colIndex"/>: the row header's, the indent width,
        /// or the column descriptor's.
        /// </summary>
        internal int ColumnWidth(int colIndex)
        {
            int indents = TableDescriptor.GroupedColumns.Count;
            if (colIndex == 0)
            {
                return TableControl.RowHeadersVisible ? TableControl.RowHeadersWidth : 0;
            }
            if (colIndex <= indents)
            {
                return TableOptions.IndentWidth;
            }
            int visibleIndex = colIndex - indents - 1;
            if (visibleIndex < TableDescriptor.VisibleColumns.Count)
            {
                GridColumnDescriptor column = TableDescriptor.Columns[TableDescriptor.VisibleColumns[visibleIndex].Name];
                return column != null ? column.Width : 0;
            }
            return 0;
        }

        /// <summary>
        /// The row element of DataGridView row <paramref name="rowIndex"/>, or null.
        /// </summary>
        internal Element ElementAt(int rowIndex)
        {
            return rowIndex >= 0 && rowIndex < table.DisplayElements.Count ? table.DisplayElements[rowIndex] : null;
        }

        /// <summary>
        /// The visible column shown in DataGridView column <paramref name="columnIndex"/>, or null
        /// for an indent column.
        /// </summary>
        internal GridColumnDescriptor ShownColumnAt(int columnIndex)
        {
            int index = columnIndex - IndentColumnCount;
            return index >= 0 && index < shownColumns.Count ? shownColumns[index] : null;
        }

        /// <summary>
        /// The font for a style's font info (cached).
        /// </summary>
        internal Font ResolveFont(GridFontInfo font)
        {
            return font.Resolve(Font, fonts);
        }

        /// <summary>
        /// The identity and style of the cell at grid indexes (<paramref name="rowIndex"/>,
        /// <paramref name="colIndex"/>), after QueryCellStyleInfo.
        /// </summary>
        internal GridTableCellStyleInfo GetTableCellStyle(int rowIndex, int colIndex)
        {
            GridTableCellStyleInfoIdentity identity = CreateIdentity(rowIndex, colIndex);
            GridTableCellStyleInfo style = new GridTableCellStyleInfo(identity);
            if (identity == null)
            {
                return style;
            }

            switch (identity.TableCellType)
            {
                case GridTableCellType.GroupCaptionCell:
                    style.BackColor = SystemColors.ControlLight;
                    style.VerticalAlignment = GridVerticalAlignment.Middle;
                    style.MergeFrom(TableDescriptor.Appearance.AnyCell);
                    Group group = identity.DisplayElement.ParentGroup;
                    string header = identity.Column != null ? identity.Column.HeaderText : identity.GroupedColumn.Name;
                    style.Text = header + ": " + FormatValue(group.Category) + " - " + group.RecordCount + " Items";
                    break;
                case GridTableCellType.ColumnHeaderCell:
                    style.MergeFrom(TableDescriptor.Appearance.AnyCell);
                    style.Text = identity.Column.HeaderText;
                    break;
                case GridTableCellType.RecordFieldCell:
                case GridTableCellType.AlternateRecordFieldCell:
                    style.MergeFrom(TableDescriptor.Appearance.AnyCell);
                    style.MergeFrom(TableDescriptor.Appearance.AnyRecordFieldCell);
                    style.MergeFrom(identity.Column.Appearance.AnyRecordFieldCell);
                    object value = identity.Column.Property.GetValue(identity.DisplayElement.GetRecord().GetData());
                    style.CellValue = value;
                    if (!style.HasCellType && value is bool)
                    {
                        style.CellType = GridCellTypeName.CheckBox.ToString();
                    }
                    style.Text = FormatValue(value);
                    break;
                default:
                    style.MergeFrom(TableDescriptor.Appearance.AnyCell);
                    break;
            }
            QueryCellStyleInfo?.Invoke(this, new GridTableCellStyleInfoEventArgs(style));
            return style;
        }

        /// <summary>
        /// Raises TableControlCellClick.
        /// </summary>
        internal void RaiseCellClick(GridTableControlCellClickEventArgs e)
        {
            TableControlCellClick?.Invoke(this, e);
        }

        /// <summary>
        /// Raises TableControlCellDoubleClick.
        /// </summary>
        internal void RaiseCellDoubleClick(GridTableControlCellClickEventArgs e)
        {
            TableControlCellDoubleClick?.Invoke(this, e);
        }

        /// <summary>
        /// Raises TableControlCurrentCellActivating.
        /// </summary>
        internal void RaiseCurrentCellActivating(GridTableControlCurrentCellActivatingEventArgs e)
        {
            TableControlCurrentCellActivating?.Invoke(this, e);
        }

        /// <summary>
        /// Sorts by the column in DataGridView column <paramref name="columnIndex"/> if it allows
        /// sorting: reverses the direction if it is the sort column already, else makes it the only one.
        /// </summary>
        internal void SortByHeader(int columnIndex)
        {
            GridColumnDescriptor column = ShownColumnAt(columnIndex);
            if (column == null || !column.AllowSort)
            {
                return;
            }
            SortColumnDescriptorCollection sorted = TableDescriptor.SortedColumns;
            if (sorted.Count == 1 && sorted[0].Name == column.Name)
            {
                sorted.ToggleDirection(column.Name);
            }
            else
            {
                sorted.Clear();
                sorted.Add(column.Name);
            }
        }

        /// <summary>
        /// Reports the user's resize of DataGridView column <paramref name="columnIndex"/> and keeps the width.
        /// </summary>
        internal void OnUserResizedColumn(int columnIndex, int width)
        {
            int colIndex = columnIndex + 1;
            TableControlResizingColumns?.Invoke(this, new GridTableControlResizingColumnsEventArgs(TableControl, new GridResizingColumnsEventArgs(GridResizeCellsReason.HitTest, colIndex)));
            TableControlResizingColumns?.Invoke(this, new GridTableControlResizingColumnsEventArgs(TableControl, new GridResizingColumnsEventArgs(GridResizeCellsReason.ManualResize, colIndex)));
            GridColumnDescriptor column = ShownColumnAt(columnIndex);
            if (column != null)
            {
                SettingWidths = true;
                try
                {
                    column.Width = width;
                }
                finally
                {
                    SettingWidths = false;
                }
            }
            RequestWidthLayout();
        }

        /// <summary>
        /// Expands or collapses <paramref name="group"/>.
        /// </summary>
        internal void ToggleGroup(Group group)
        {
            table.ToggleExpanded(group, ChildGroupOptions);
            SyncRows();
        }

        /// <summary>
        /// Runs <paramref name="action"/> (the table control's own mouse handling) and puts the row
        /// selection back to the selected records afterwards.
        /// </summary>
        internal void KeepSelection(Action action)
        {
            syncingSelection = true;
            try
            {
                action();
                ShowSelectedRecords();
            }
            finally
            {
                syncingSelection = false;
            }
        }

        /// <summary>
        /// Runs <paramref name="action"/> (the table control's own mouse or key handling) and
        /// reports the selection once afterwards, however often the rows' selection changed meanwhile.
        /// </summary>
        internal void BatchSelection(Action action)
        {
            selectionBatchDepth++;
            try
            {
                action();
            }
            finally
            {
                selectionBatchDepth--;
            }
            if (selectionBatchDepth == 0 && selectionChangedInBatch)
            {
                selectionChangedInBatch = false;
                OnTableSelectionChanged();
            }
        }

        /// <summary>
        /// Makes the cell in DataGridView column <paramref name="columnIndex"/> (clamped to the
        /// columns) of row <paramref name="rowIndex"/> current, keeping that row selected.
        /// </summary>
        internal void MoveCurrentCell(int rowIndex, int columnIndex)
        {
            if (TableControl.Columns.Count == 0)
            {
                return;
            }
            int column = Math.Max(0, Math.Min(TableControl.Columns.Count - 1, columnIndex));
            syncingSelection = true;
            try
            {
                TableControl.CurrentCell = TableControl[column, rowIndex];
                if (!TableControl.MultiSelect)
                {
                    TableControl.ClearSelection();
                }
                TableControl.Rows[rowIndex].Selected = true;
            }
            finally
            {
                syncingSelection = false;
            }
            OnTableSelectionChanged();
        }

        /// <summary>
        /// Takes the selected rows as the selected records (captions are not records) and reports a change.
        /// </summary>
        internal void OnTableSelectionChanged()
        {
            if (syncingSelection)
            {
                return;
            }
            if (selectionBatchDepth > 0)
            {
                selectionChangedInBatch = true;
                return;
            }
            if (TableOptions.ListBoxSelectionMode == System.Windows.Forms.SelectionMode.None)
            {
                syncingSelection = true;
                try
                {
                    TableControl.ClearSelection();
                }
                finally
                {
                    syncingSelection = false;
                }
                return;
            }

            List<int> rows = new List<int>();
            foreach (DataGridViewRow row in TableControl.SelectedRows)
            {
                rows.Add(row.Index);
            }
            rows.Sort();
            List<Record> records = new List<Record>();
            foreach (int row in rows)
            {
                Record record = ElementAt(row) as Record;
                if (record != null)
                {
                    records.Add(record);
                }
            }
            if (table.SelectedRecords.Set(records))
            {
                RaiseSelectedRecordsChanged(SelectedRecordsChangedType.SelectionChanged);
            }
        }

        /// <summary>
        /// Schedules a refit of the column widths.
        /// </summary>
        internal void RequestWidthLayout()
        {
            lock (updateLock)
            {
                if (widthLayoutScheduled || !IsHandleCreated)
                {
                    return;
                }
                widthLayoutScheduled = true;
            }
            BeginInvoke(new Action(() =>
            {
                lock (updateLock)
                {
                    widthLayoutScheduled = false;
                }
                ApplyColumnWidths();
            }));
        }

        /// <summary>
        /// Keeps the table's background the control's.
        /// </summary>
        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            TableControl.BackgroundColor = BackColor;
        }

        /// <summary>
        /// Repaints the table too, so changed values of the bound objects show.
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            base.OnInvalidated(e);
            TableControl.Invalidate();
        }

        /// <summary>
        /// Lays out what was set before the control had a window.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            RequestUpdate(false, false);
        }

        /// <summary>
        /// Forgets the bound list and the cached fonts.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (boundList != null)
                {
                    boundList.ListChanged -= OnListChanged;
                    boundList = null;
                }
                foreach (Font font in fonts.Values)
                {
                    font.Dispose();
                }
                fonts.Clear();
            }
            base.Dispose(disposing);
        }

        private bool IsOnUiThread
        {
            get { return Thread.CurrentThread.ManagedThreadId == uiThreadId; }
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            RequestUpdate(false, true);
        }

        private void OnDescriptorChanged(DescriptorChange change)
        {
            switch (change)
            {
                case DescriptorChange.Columns:
                    RequestUpdate(true, true);
                    break;
                case DescriptorChange.Sort:
                    RequestUpdate(false, true);
                    break;
                case DescriptorChange.Width:
                    if (!SettingWidths)
                    {
                        RequestUpdate(false, false);
                    }
                    break;
                default:
                    TableControl.Invalidate();
                    break;
            }
        }

        private void OnTableOptionsChanged()
        {
            System.Windows.Forms.SelectionMode mode = TableOptions.ListBoxSelectionMode;
            TableControl.MultiSelect = mode == System.Windows.Forms.SelectionMode.MultiSimple || mode == System.Windows.Forms.SelectionMode.MultiExtended;
            RequestUpdate(true, true);
        }

        /// <summary>
        /// Marks what must be rebuilt and brings the grid up to date on the UI thread: later in
        /// the message loop (so many changes give one rebuild), or when the window is created.
        /// </summary>
        private void RequestUpdate(bool columns, bool rows)
        {
            lock (updateLock)
            {
                columnsDirty |= columns;
                rowsDirty |= rows;
                if (initializing || updateScheduled || !IsHandleCreated)
                {
                    return;
                }
                updateScheduled = true;
            }
            try
            {
                BeginInvoke(new Action(PerformUpdate));
            }
            catch (InvalidOperationException)
            {
                // The window went away meanwhile; OnHandleCreated updates when there is one again.
                lock (updateLock)
                {
                    updateScheduled = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the columns and rows that are out of date, refits the widths and repaints.
        /// </summary>
        private void PerformUpdate()
        {
            bool columns;
            bool rows;
            lock (updateLock)
            {
                updateScheduled = false;
                columns = columnsDirty;
                rows = rowsDirty || columnsDirty;
                columnsDirty = false;
                rowsDirty = false;
            }
            if (columns)
            {
                RebuildColumns();
            }
            if (rows)
            {
                RebuildRows();
            }
            ApplyColumnWidths();
            UpdateSortGlyph();
            TableControl.Invalidate();
        }

        private void RebuildColumns()
        {
            SettingWidths = true;
            syncingSelection = true;
            try
            {
                TableControl.Rows.Clear();
                TableControl.Columns.Clear();
                shownColumns = new List<GridColumnDescriptor>();
                foreach (GridVisibleColumnDescriptor visible in TableDescriptor.VisibleColumns)
                {
                    GridColumnDescriptor column = TableDescriptor.Columns[visible.Name];
                    if (column != null)
                    {
                        shownColumns.Add(column);
                    }
                }
                if (shownColumns.Count == 0)
                {
                    IndentColumnCount = 0;
                    return;
                }

                IndentColumnCount = TableDescriptor.GroupedColumns.Count;
                for (int i = 0; i < IndentColumnCount; i++)
                {
                    DataGridViewTextBoxColumn indent = new DataGridViewTextBoxColumn();
                    indent.HeaderText = "";
                    indent.MinimumWidth = 2;
                    indent.Width = Math.Max(2, TableOptions.IndentWidth);
                    indent.Resizable = DataGridViewTriState.False;
                    indent.SortMode = DataGridViewColumnSortMode.NotSortable;
                    indent.Frozen = true;
                    TableControl.Columns.Add(indent);
                }
                foreach (GridColumnDescriptor column in shownColumns)
                {
                    DataGridViewTextBoxColumn shown = new DataGridViewTextBoxColumn();
                    shown.Name = column.Name;
                    shown.HeaderText = column.HeaderText;
                    shown.MinimumWidth = 5;
                    shown.Width = Math.Max(5, column.Width);
                    shown.SortMode = DataGridViewColumnSortMode.Programmatic;
                    TableControl.Columns.Add(shown);
                }
            }
            finally
            {
                SettingWidths = false;
                syncingSelection = false;
            }
        }

        private void RebuildRows()
        {
            List<object> items = new List<object>();
            IList list = dataSource as IList;
            if (list == null && dataSource is IListSource listSource)
            {
                list = listSource.GetList();
            }
            if (list != null)
            {
                // Indexed reads without an enumerator, since a scan thread may change the list meanwhile.
                for (int i = 0; i < list.Count; i++)
                {
                    try
                    {
                        items.Add(list[i]);
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        break;
                    }
                }
            }
            table.Rebuild(items, fields, TableDescriptor, ChildGroupOptions);
            SyncRows();
        }

        /// <summary>
        /// Sets the DataGridView rows to the table's shown rows and selects the rows of the
        /// selected records; reports records that left the selection because they left the list.
        /// </summary>
        private void SyncRows()
        {
            List<Record> kept = new List<Record>();
            foreach (SelectedRecord selected in table.SelectedRecords)
            {
                if (table.Contains(selected.Record))
                {
                    kept.Add(selected.Record);
                }
            }
            bool changed = table.SelectedRecords.Set(kept);

            syncingSelection = true;
            try
            {
                int count = TableControl.Columns.Count == 0 ? 0 : table.DisplayElements.Count;
                if (TableControl.RowCount != count)
                {
                    TableControl.RowCount = count;
                }
                ShowSelectedRecords();
            }
            finally
            {
                syncingSelection = false;
            }
            TableControl.Invalidate();
            if (changed)
            {
                RaiseSelectedRecordsChanged(SelectedRecordsChangedType.SelectionChanged);
            }
        }

        /// <summary>
        /// Selects exactly the rows of the selected records, with the first of them current.
        /// </summary>
        private void ShowSelectedRecords()
        {
            TableControl.ClearSelection();
            bool first = true;
            foreach (SelectedRecord selected in table.SelectedRecords)
            {
                int row = table.IndexOf(selected.Record);
                if (row < 0 || row >= TableControl.RowCount)
                {
                    continue;
                }
                if (first && (TableControl.CurrentCell == null || TableControl.CurrentCell.RowIndex != row))
                {
                    TableControl.CurrentCell = TableControl[Math.Min(IndentColumnCount, TableControl.Columns.Count - 1), row];
                    TableControl.ClearSelection();
                }
                first = false;
                TableControl.Rows[row].Selected = true;
            }
        }

        /// <summary>
        /// Sets each column's width to the descriptor's, or to what a QueryColWidth handler decides.
        /// </summary>
        private void ApplyColumnWidths()
        {
            if (SettingWidths || TableControl.Columns.Count == 0)
            {
                return;
            }
            lock (updateLock)
            {
                if (columnsDirty)
                {
                    return;
                }
            }
            SettingWidths = true;
            try
            {
                int last = IndentColumnCount + shownColumns.Count;
                for (int colIndex = 0; colIndex <= last; colIndex++)
                {
                    GridRowColSizeEventArgs e = new GridRowColSizeEventArgs(colIndex, ColumnWidth(colIndex));
                    TableControl.Model.RaiseQueryColWidth(e);
                    if (colIndex == 0)
                    {
                        if (TableControl.RowHeadersVisible)
                        {
                            TableControl.RowHeadersWidth = Math.Max(4, Math.Min(32768, e.Size));
                        }
                    }
                    else
                    {
                        DataGridViewColumn column = TableControl.Columns[colIndex - 1];
                        column.Width = Math.Max(column.MinimumWidth, Math.Min(65535, e.Size));
                    }
                }
            }
            finally
            {
                SettingWidths = false;
            }
        }

        private void UpdateSortGlyph()
        {
            SortColumnDescriptor sorted = TableDescriptor.SortedColumns.Count > 0 ? TableDescriptor.SortedColumns[0] : null;
            for (int i = IndentColumnCount; i < TableControl.Columns.Count; i++)
            {
                GridColumnDescriptor column = ShownColumnAt(i);
                SortOrder order = SortOrder.None;
                if (sorted != null && column != null && column.Name == sorted.Name)
                {
                    order = sorted.SortDirection == ListSortDirection.Ascending ? SortOrder.Ascending : SortOrder.Descending;
                }
                TableControl.Columns[i].HeaderCell.SortGlyphDirection = order;
            }
        }

        private void OnClearSelectedRecordsRequested(object sender, EventArgs e)
        {
            syncingSelection = true;
            try
            {
                TableControl.ClearSelection();
            }
            finally
            {
                syncingSelection = false;
            }
            if (table.SelectedRecords.Set(new List<Record>()))
            {
                RaiseSelectedRecordsChanged(SelectedRecordsChangedType.Cleared);
            }
        }

        private void RaiseSelectedRecordsChanged(SelectedRecordsChangedType action)
        {
            SelectedRecord first = table.SelectedRecords.Count > 0 ? table.SelectedRecords[0] : null;
            SelectedRecordsChanged?.Invoke(this, new SelectedRecordsChangedEventArgs(action, first));
        }

        private GridTableCellStyleInfoIdentity CreateIdentity(int rowIndex, int colIndex)
        {
            int indents = IndentColumnCount;
            if (colIndex < 0 || colIndex > indents + shownColumns.Count)
            {
                return null;
            }
            GridColumnDescriptor column = colIndex > indents ? shownColumns[colIndex - indents - 1] : null;
            if (rowIndex == 1)
            {
                return new GridTableCellStyleInfoIdentity(rowIndex, colIndex, column != null ? GridTableCellType.ColumnHeaderCell : GridTableCellType.IndentCell, column, null, null);
            }
            Element element = ElementAt(rowIndex - 2);
            if (element == null)
            {
                return null;
            }
            if (element is CaptionRow)
            {
                SortColumnDescriptor grouped = table.GroupColumnAt(element.ParentGroup.Level);
                return new GridTableCellStyleInfoIdentity(rowIndex, colIndex, GridTableCellType.GroupCaptionCell, TableDescriptor.Columns[grouped.Name], grouped, element);
            }
            if (column == null)
            {
                return new GridTableCellStyleInfoIdentity(rowIndex, colIndex, GridTableCellType.IndentCell, null, null, element);
            }
            GridTableCellType type = table.IsAlternate(rowIndex - 2) ? GridTableCellType.AlternateRecordFieldCell : GridTableCellType.RecordFieldCell;
            return new GridTableCellStyleInfoIdentity(rowIndex, colIndex, type, column, null, element);
        }
    }
}
