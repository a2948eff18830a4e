// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): the grid's
// enumerations, written from the callers in 001_CMOSMEATools only.

namespace Syncfusion.Windows.Forms.Grid
{
    /// <summary>
    /// When a clicked cell becomes current. The stand-in grid is read-only and never opens a cell
    /// editor, so every value only selects.
    /// </summary>
    public enum GridCellActivateAction
    {
        /// <summary>Clicks select rows; no cell is activated.</summary>
        None,
        /// <summary>A click makes the cell current.</summary>
        SetCurrent,
        /// <summary>A click activates the cell.</summary>
        ClickOnCell,
        /// <summary>A double click activates the cell.</summary>
        DblClickOnCell,
    }

    /// <summary>
    /// Vertical placement of a cell's content.
    /// </summary>
    public enum GridVerticalAlignment
    {
        /// <summary>At the top edge.</summary>
        Top,
        /// <summary>Centred.</summary>
        Middle,
        /// <summary>At the bottom edge.</summary>
        Bottom,
    }

    /// <summary>
    /// The names of the cell types; a style's CellType holds one of them as text.
    /// </summary>
    public enum GridCellTypeName
    {
        /// <summary>Text (the default for all but bool fields).</summary>
        TextBox,
        /// <summary>Text that is never edited.</summary>
        Static,
        /// <summary>A check box (the default for bool fields).</summary>
        CheckBox,
        /// <summary>The image ImageIndex of the style's ImageList.</summary>
        Image,
    }

    /// <summary>
    /// Why column widths are being changed.
    /// </summary>
    public enum GridResizeCellsReason
    {
        /// <summary>The user has taken hold of a column border with the mouse.</summary>
        HitTest,
        /// <summary>The user's drag sets the column's new width.</summary>
        ManualResize,
    }

    /// <summary>
    /// How the border of the current cell is shown. The stand-in shows selected rows only, so the
    /// value is kept and has no effect.
    /// </summary>
    public enum GridShowCurrentCellBorder
    {
        /// <summary>Always drawn.</summary>
        AlwaysVisible,
        /// <summary>Drawn grey when the grid has no focus.</summary>
        GrayWhenLostFocus,
        /// <summary>Never drawn.</summary>
        HideAlways,
    }
}
