// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): the cell style
// of the grid, written from the callers in 001_CMOSMEATools only.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
    /// <summary>
    /// The font of a cell style. Unset parts come from the grid's font.
    /// </summary>
    public class GridFontInfo
    {
        private FontStyle? fontStyle;
        private float? size;

        /// <summary>
        /// Bold, italic, ...; until set, cells use the grid font's style (and this reads Regular).
        /// </summary>
        public FontStyle FontStyle
        {
            get { return fontStyle ?? FontStyle.Regular; }
            set { fontStyle = value; }
        }

        /// <summary>
        /// The size in points; until set, cells use the grid font's size (and this reads 0).
        /// </summary>
        public float Size
        {
            get { return size ?? 0f; }
            set { size = value; }
        }

        /// <summary>
        /// Copies the parts set in <paramref name="other"/>.
        /// </summary>
        internal void MergeFrom(GridFontInfo other)
        {
            fontStyle = other.fontStyle ?? fontStyle;
            size = other.size ?? size;
        }

        /// <summary>
        /// The font to draw with: <paramref name="baseFont"/> changed by the parts set here, taken
        /// from (and kept in) <paramref name="cache"/>.
        /// </summary>
        internal Font Resolve(Font baseFont, Dictionary<string, Font> cache)
        {
            if (fontStyle == null && size == null)
            {
                return baseFont;
            }
            FontStyle style = fontStyle ?? baseFont.Style;
            float points = size ?? baseFont.SizeInPoints;
            string key = baseFont.FontFamily.Name + "|" + points + "|" + (int)style;
            Font font;
            if (!cache.TryGetValue(key, out font))
            {
                font = new Font(baseFont.FontFamily, points, style, GraphicsUnit.Point);
                cache.Add(key, font);
            }
            return font;
        }
    }

    /// <summary>
    /// The look and content of a cell. Appearance objects hold only the parts set on them; a cell's
    /// style is the grid's defaults with the set parts of each appearance laid over it in turn.
    /// </summary>
    public class GridStyleInfo
    {
        private string text;
        private GridFontInfo font;
        private string cellType;
        private ImageList imageList;
        private int? imageIndex;
        private string cellTipText;
        private Color? backColor;
        private GridVerticalAlignment? verticalAlignment;
        private bool? wrapText;
        private StringTrimming? trimming;

        /// <summary>
        /// The text shown in the cell.
        /// </summary>
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// The cell's font; its unset parts come from the grid's font.
        /// </summary>
        public GridFontInfo Font
        {
            get { return font ?? (font = new GridFontInfo()); }
        }

        /// <summary>
        /// The cell type as the text of a <see cref="GridCellTypeName"/> ("TextBox", "CheckBox", "Image", ...).
        /// </summary>
        public string CellType
        {
            get { return cellType ?? GridCellTypeName.TextBox.ToString(); }
            set { cellType = value; }
        }

        /// <summary>
        /// The images an Image cell picks from.
        /// </summary>
        public ImageList ImageList
        {
            get { return imageList; }
            set { imageList = value; }
        }

        /// <summary>
        /// The index in <see cref="ImageList"/> of the image an Image cell shows; -1 for none.
        /// </summary>
        public int ImageIndex
        {
            get { return imageIndex ?? -1; }
            set { imageIndex = value; }
        }

        /// <summary>
        /// The tooltip shown while the mouse rests on the cell.
        /// </summary>
        public string CellTipText
        {
            get { return cellTipText; }
            set { cellTipText = value; }
        }

        /// <summary>
        /// The background colour (default: the window colour).
        /// </summary>
        public Color BackColor
        {
            get { return backColor ?? SystemColors.Window; }
            set { backColor = value; }
        }

        /// <summary>
        /// The vertical placement of the content (default: Top).
        /// </summary>
        public GridVerticalAlignment VerticalAlignment
        {
            get { return verticalAlignment ?? GridVerticalAlignment.Top; }
            set { verticalAlignment = value; }
        }

        /// <summary>
        /// Whether long text wraps onto more lines (default: true).
        /// </summary>
        public bool WrapText
        {
            get { return wrapText ?? true; }
            set { wrapText = value; }
        }

        /// <summary>
        /// How text that does not fit is cut (default: at a character).
        /// </summary>
        public StringTrimming Trimming
        {
            get { return trimming ?? StringTrimming.Character; }
            set { trimming = value; }
        }

        /// <summary>
        /// Whether a cell type was set (so a bool field keeps its check box otherwise).
        /// </summary>
        internal bool HasCellType
        {
            get { return cellType != null; }
        }

        /// <summary>
        /// The field value behind a record cell (for check boxes); null for other cells.
        /// </summary>
        internal object CellValue { get; set; }

        /// <summary>
        /// Lays the parts set in <paramref name="other"/> over this style.
        /// </summary>
        internal void MergeFrom(GridStyleInfo other)
        {
            text = other.text ?? text;
            if (other.font != null)
            {
                Font.MergeFrom(other.font);
            }
            cellType = other.cellType ?? cellType;
            imageList = other.imageList ?? imageList;
            imageIndex = other.imageIndex ?? imageIndex;
            cellTipText = other.cellTipText ?? cellTipText;
            backColor = other.backColor ?? backColor;
            verticalAlignment = other.verticalAlignment ?? verticalAlignment;
            wrapText = other.wrapText ?? wrapText;
            trimming = other.trimming ?? trimming;
        }
    }
}
