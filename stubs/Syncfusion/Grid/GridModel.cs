// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): the grid model
// (column width queries), written from the callers in 001_CMOSMEATools only.
using System;

namespace Syncfusion.Windows.Forms.Grid
{
    /// <summary>
    /// Arguments of QueryColWidth: a handler that sets <see cref="Size"/> and <see cref="Handled"/>
    /// decides the width of the column <see cref="Index"/>.
    /// </summary>
    public class GridRowColSizeEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the query for column <paramref name="index"/>, whose width is now <paramref name="size"/>.
        /// </summary>
        public GridRowColSizeEventArgs(int index, int size)
        {
            Index = index;
            Size = size;
        }

        /// <summary>
        /// The column index (0 = row header, then one indent column per grouped column, then the
        /// visible columns).
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// The width; used only if <see cref="Handled"/> is set.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Set by a handler that decided <see cref="Size"/>.
        /// </summary>
        public bool Handled { get; set; }
    }

    /// <summary>
    /// Handles a column width query.
    /// </summary>
    public delegate void GridRowColSizeEventHandler(object sender, GridRowColSizeEventArgs e);

    /// <summary>
    /// The widths of the columns, by column index (see <see cref="GridRowColSizeEventArgs.Index"/>).
    /// </summary>
    public class GridColWidthCollection
    {
        private readonly Func<int, int> widthOf;
        private readonly Func<int> count;

        /// <summary>
        /// Creates the view on widths given by <paramref name="widthOf"/> for
        /// <paramref name="count"/> columns.
        /// </summary>
        internal GridColWidthCollection(Func<int, int> widthOf, Func<int> count)
        {
            this.widthOf = widthOf;
            this.count = count;
        }

        /// <summary>
        /// The width of column <paramref name="index"/>; 0 outside the columns.
        /// </summary>
        public int this[int index]
        {
            get { return index >= 0 && index < count() ? widthOf(index) : 0; }
        }

        /// <summary>
        /// The total width of the columns <paramref name="from"/> to <paramref name="to"/>, both
        /// included; 0 for an empty range.
        /// </summary>
        public int GetTotal(int from, int to)
        {
            int total = 0;
            for (int index = Math.Max(0, from); index <= to && index < count(); index++)
            {
                total += widthOf(index);
            }
            return total;
        }
    }

    /// <summary>
    /// The layout model of a grid's table control.
    /// </summary>
    public class GridModel
    {
        /// <summary>
        /// Creates the model with the given width view.
        /// </summary>
        internal GridModel(GridColWidthCollection colWidths)
        {
            ColWidths = colWidths;
        }

        /// <summary>
        /// Raised for each column whenever the grid lays out its columns (data or size changed,
        /// Refresh); a handler may decide the width.
        /// </summary>
        public event GridRowColSizeEventHandler QueryColWidth;

        /// <summary>
        /// The current column widths.
        /// </summary>
        public GridColWidthCollection ColWidths { get; }

        /// <summary>
        /// Asks the handlers for the width of a column.
        /// </summary>
        internal void RaiseQueryColWidth(GridRowColSizeEventArgs e)
        {
            QueryColWidth?.Invoke(this, e);
        }
    }
}
