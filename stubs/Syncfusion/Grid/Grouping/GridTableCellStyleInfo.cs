// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): the cell
// identities, styles and event arguments of the grid grouping control, written from the callers in
// 001_CMOSMEATools only.
using System;
using Syncfusion.Grouping;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    /// <summary>
    /// What a cell of the grouping grid shows.
    /// </summary>
    public enum GridTableCellType
    {
        /// <summary>A cell of the row header or a group indent column, outside group captions.</summary>
        IndentCell,
        /// <summary>A column header.</summary>
        ColumnHeaderCell,
        /// <summary>Any cell of a group's caption row.</summary>
        GroupCaptionCell,
        /// <summary>A field of a record in an even row of its group (counting from 0).</summary>
        RecordFieldCell,
        /// <summary>A field of a record in an odd row of its group.</summary>
        AlternateRecordFieldCell,
    }

    /// <summary>
    /// Names one cell: its type, column and the row element it belongs to.
    /// </summary>
    public class GridTableCellStyleInfoIdentity
    {
        /// <summary>
        /// Creates the identity of a cell at (<paramref name="rowIndex"/>, <paramref name="colIndex"/>).
        /// </summary>
        internal GridTableCellStyleInfoIdentity(int rowIndex, int colIndex, GridTableCellType tableCellType, GridColumnDescriptor column, SortColumnDescriptor groupedColumn, Element displayElement)
        {
            RowIndex = rowIndex;
            ColIndex = colIndex;
            TableCellType = tableCellType;
            Column = column;
            GroupedColumn = groupedColumn;
            DisplayElement = displayElement;
        }

        /// <summary>
        /// The row index (see GridCellClickEventArgs).
        /// </summary>
        public int RowIndex { get; }

        /// <summary>
        /// The column index (see GridRowColSizeEventArgs.Index).
        /// </summary>
        public int ColIndex { get; }

        /// <summary>
        /// What the cell shows.
        /// </summary>
        public GridTableCellType TableCellType { get; }

        /// <summary>
        /// The column of a header or record field cell; for a group caption, the grouped column.
        /// Null for indent cells.
        /// </summary>
        public GridColumnDescriptor Column { get; }

        /// <summary>
        /// For a group caption, the grouped column of its level; null otherwise.
        /// </summary>
        public SortColumnDescriptor GroupedColumn { get; }

        /// <summary>
        /// The row element: the record or the group caption; null in the header row.
        /// </summary>
        public Element DisplayElement { get; }
    }

    /// <summary>
    /// The style of one cell of the grouping grid, with the cell's identity.
    /// </summary>
    public class GridTableCellStyleInfo : GridStyleInfo
    {
        /// <summary>
        /// Creates the style of the cell <paramref name="identity"/> (null outside the table).
        /// </summary>
        internal GridTableCellStyleInfo(GridTableCellStyleInfoIdentity identity)
        {
            TableCellIdentity = identity;
        }

        /// <summary>
        /// Which cell this is; null for a position outside the table.
        /// </summary>
        public GridTableCellStyleInfoIdentity TableCellIdentity { get; }
    }

    /// <summary>
    /// Arguments of QueryCellStyleInfo: handlers change <see cref="Style"/> before the cell is drawn.
    /// </summary>
    public class GridTableCellStyleInfoEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments for <paramref name="style"/>.
        /// </summary>
        public GridTableCellStyleInfoEventArgs(GridTableCellStyleInfo style)
        {
            Style = style;
        }

        /// <summary>
        /// The style the cell will be drawn with.
        /// </summary>
        public GridTableCellStyleInfo Style { get; }

        /// <summary>
        /// Which cell is asked for.
        /// </summary>
        public GridTableCellStyleInfoIdentity TableCellIdentity
        {
            get { return Style.TableCellIdentity; }
        }
    }

    /// <summary>
    /// A click or double click on a cell of the table control.
    /// </summary>
    public class GridTableControlCellClickEventArgs : EventArgs
    {
        /// <summary>
        /// Wraps <paramref name="inner"/> for <paramref name="tableControl"/>.
        /// </summary>
        public GridTableControlCellClickEventArgs(GridTableControl tableControl, GridCellClickEventArgs inner)
        {
            TableControl = tableControl;
            Inner = inner;
        }

        /// <summary>
        /// The table control clicked.
        /// </summary>
        public GridTableControl TableControl { get; }

        /// <summary>
        /// The clicked cell.
        /// </summary>
        public GridCellClickEventArgs Inner { get; }
    }

    /// <summary>
    /// A cell of the table control is about to become current.
    /// </summary>
    public class GridTableControlCurrentCellActivatingEventArgs : EventArgs
    {
        /// <summary>
        /// Wraps <paramref name="inner"/> for <paramref name="tableControl"/>.
        /// </summary>
        public GridTableControlCurrentCellActivatingEventArgs(GridTableControl tableControl, GridCurrentCellActivatingEventArgs inner)
        {
            TableControl = tableControl;
            Inner = inner;
        }

        /// <summary>
        /// The table control.
        /// </summary>
        public GridTableControl TableControl { get; }

        /// <summary>
        /// The cell; handlers may change its column or cancel.
        /// </summary>
        public GridCurrentCellActivatingEventArgs Inner { get; }
    }

    /// <summary>
    /// The user is resizing a column of the table control.
    /// </summary>
    public class GridTableControlResizingColumnsEventArgs : EventArgs
    {
        /// <summary>
        /// Wraps <paramref name="inner"/> for <paramref name="tableControl"/>.
        /// </summary>
        public GridTableControlResizingColumnsEventArgs(GridTableControl tableControl, GridResizingColumnsEventArgs inner)
        {
            TableControl = tableControl;
            Inner = inner;
        }

        /// <summary>
        /// The table control.
        /// </summary>
        public GridTableControl TableControl { get; }

        /// <summary>
        /// The stage of the resize.
        /// </summary>
        public GridResizingColumnsEventArgs Inner { get; }
    }
}
