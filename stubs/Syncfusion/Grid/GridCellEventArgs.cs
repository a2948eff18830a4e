// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): the grid's cell
// event arguments, written from the callers in 001_CMOSMEATools only.
using System;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
    /// <summary>
    /// A click or double click on a cell. Rows: 0 = table caption (not shown), 1 = column headers,
    /// 2 and up = the shown group captions and records. Columns: see GridRowColSizeEventArgs.Index.
    /// </summary>
    public class GridCellClickEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments for the cell at (<paramref name="rowIndex"/>, <paramref name="colIndex"/>).
        /// </summary>
        public GridCellClickEventArgs(int rowIndex, int colIndex, MouseEventArgs mouseEventArgs)
        {
            RowIndex = rowIndex;
            ColIndex = colIndex;
            MouseEventArgs = mouseEventArgs;
        }

        /// <summary>
        /// The row of the clicked cell.
        /// </summary>
        public int RowIndex { get; }

        /// <summary>
        /// The column of the clicked cell.
        /// </summary>
        public int ColIndex { get; }

        /// <summary>
        /// The mouse event behind the click.
        /// </summary>
        public MouseEventArgs MouseEventArgs { get; }
    }

    /// <summary>
    /// A cell is about to become current after a mouse press on a record. A handler may cancel it or
    /// move it to another column (column 0: the row becomes current without moving to a cell).
    /// </summary>
    public class GridCurrentCellActivatingEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments for the cell at (<paramref name="rowIndex"/>, <paramref name="colIndex"/>).
        /// </summary>
        public GridCurrentCellActivatingEventArgs(int rowIndex, int colIndex)
        {
            RowIndex = rowIndex;
            ColIndex = colIndex;
        }

        /// <summary>
        /// The row that becomes current.
        /// </summary>
        public int RowIndex { get; }

        /// <summary>
        /// The column that becomes current; a handler may change it.
        /// </summary>
        public int ColIndex { get; set; }

        /// <summary>
        /// Set by a handler to keep the current cell and the selection as they are.
        /// </summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// The user is resizing a column.
    /// </summary>
    public class GridResizingColumnsEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments for column <paramref name="colIndex"/>.
        /// </summary>
        public GridResizingColumnsEventArgs(GridResizeCellsReason reason, int colIndex)
        {
            Reason = reason;
            ColIndex = colIndex;
        }

        /// <summary>
        /// The stage of the resize.
        /// </summary>
        public GridResizeCellsReason Reason { get; }

        /// <summary>
        /// The column being resized.
        /// </summary>
        public int ColIndex { get; }
    }
}
