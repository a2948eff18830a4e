// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): the table
// control of the grid grouping control, a virtual-mode DataGridView that draws group captions and styled
// cells, written from the callers in 001_CMOSMEATools only.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Syncfusion.Grouping;

namespace Syncfusion.Windows.Forms.Grid.Grouping
{
    /// <summary>
    /// The scrolling table of a <see cref="GridGroupingControl"/>. Its DataGridView columns are one
    /// indent column per grouped column, then the visible columns; its rows are the table's shown
    /// rows. Grid indexes are DataGridView indexes shifted: column + 1 (column 0 is the row header)
    /// and row + 2 (row 0 is the table caption, row 1 the column headers).
    /// </summary>
    public class GridTableControl : DataGridView
    {
        private const int GlyphSize = 9;
        private readonly GridGroupingControl owner;
        private readonly ToolTip tip = new ToolTip();
        private readonly Timer tipTimer = new Timer();
        private Point tipCell = new Point(-1, -1);
        private Point tipPosition;
        private bool resizedDuringPress;

        /// <summary>
        /// Creates the table control of <paramref name="owner"/>.
        /// </summary>
        internal GridTableControl(GridGroupingControl owner)
        {
            this.owner = owner;
            VirtualMode = true;
            ReadOnly = true;
            EditMode = DataGridViewEditMode.EditProgrammatically;
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            AllowUserToOrderColumns = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MultiSelect = false;
            RowHeadersVisible = false;
            BorderStyle = BorderStyle.None;
            ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            ShowCellToolTips = false;
            tipTimer.Interval = 500;
            tipTimer.Tick += OnTipTimerTick;
            StandardTab = true;
            Model = new GridModel(new GridColWidthCollection(owner.ColumnWidth, owner.ColumnCount));
            if (VerticalScrollBar != null)
            {
                VerticalScrollBar.VisibleChanged += (sender, e) => owner.RequestWidthLayout();
            }
        }

        /// <summary>
        /// The layout model (column width queries and widths).
        /// </summary>
        public GridModel Model { get; }

        /// <summary>
        /// Whether the vertical scroll bar is shown.
        /// </summary>
        public bool VScroll
        {
            get { return VerticalScrollBar != null && VerticalScrollBar.Visible; }
        }

        /// <summary>
        /// The style of the cell at (<paramref name="rowIndex"/>, <paramref name="colIndex"/>) in grid
        /// indexes, after the QueryCellStyleInfo handlers; its TableCellIdentity is null outside the table.
        /// </summary>
        public GridTableCellStyleInfo GetTableViewStyleInfo(int rowIndex, int colIndex)
        {
            return owner.GetTableCellStyle(rowIndex, colIndex);
        }

        /// <summary>
        /// Supplies the text of a record cell (for tooltips of cut text and for copying).
        /// </summary>
        protected override void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
        {
            base.OnCellValueNeeded(e);
            Record record = owner.ElementAt(e.RowIndex) as Record;
            GridColumnDescriptor column = owner.ShownColumnAt(e.ColumnIndex);
            if (record != null && column != null)
            {
                e.Value = GridGroupingControl.FormatValue(column.Property.GetValue(record.GetData()));
            }
        }

        /// <summary>
        /// Starts the tooltip wait when the mouse moves onto another cell.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            HitTestInfo hit = HitTest(e.X, e.Y);
            Point cell = hit.Type == DataGridViewHitTestType.Cell ? new Point(hit.ColumnIndex, hit.RowIndex) : new Point(-1, -1);
            tipPosition = new Point(e.X, e.Y + Cursor.Size.Height / 2 + 4);
            if (cell != tipCell)
            {
                tipCell = cell;
                HideTip();
                if (cell.Y >= 0)
                {
                    tipTimer.Start();
                }
            }
        }

        /// <summary>
        /// Hides the tooltip when the mouse leaves.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            tipCell = new Point(-1, -1);
            HideTip();
        }

        /// <summary>
        /// Releases the tooltip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                tipTimer.Dispose();
                tip.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Shows the CellTipText of the cell the mouse has rested on (DataGridView's own cell
        /// tooltips are off: Mono shows none).
        /// </summary>
        private void OnTipTimerTick(object sender, EventArgs e)
        {
            tipTimer.Stop();
            if (tipCell.Y < 0 || tipCell.Y >= RowCount)
            {
                return;
            }
            string text = GetTableViewStyleInfo(tipCell.Y + 2, tipCell.X + 1).CellTipText;
            if (!string.IsNullOrEmpty(text))
            {
                tip.Show(text, this, tipPosition.X, tipPosition.Y, 5000);
            }
        }

        private void HideTip()
        {
            tipTimer.Stop();
            tip.Hide(this);
        }

        /// <summary>
        /// Draws header images, group captions and record cells from their styles.
        /// </summary>
        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            base.OnCellPainting(e);
            if (e.Handled || e.ColumnIndex < 0)
            {
                return;
            }
            if (e.RowIndex < 0)
            {
                PaintHeader(e);
                return;
            }
            Element element = owner.ElementAt(e.RowIndex);
            if (element is CaptionRow caption)
            {
                PaintCaption(e, caption);
            }
            else if (element is Record)
            {
                PaintRecordCell(e);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Keeps the selection on a press on a group caption (a press on its +/- box expands or
        /// collapses it), and raises TableControlCurrentCellActivating for a press on a record.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            resizedDuringPress = false;
            HitTestInfo hit = HitTest(e.X, e.Y);
            if (e.Button != MouseButtons.Left || hit.Type != DataGridViewHitTestType.Cell || hit.RowIndex < 0)
            {
                owner.BatchSelection(() => base.OnMouseDown(e));
                return;
            }

            Element element = owner.ElementAt(hit.RowIndex);
            if (element is CaptionRow caption)
            {
                owner.KeepSelection(() => base.OnMouseDown(e));
                if (hit.ColumnIndex == caption.ParentGroup.Level)
                {
                    owner.ToggleGroup(caption.ParentGroup);
                }
                return;
            }

            GridCurrentCellActivatingEventArgs args = new GridCurrentCellActivatingEventArgs(hit.RowIndex + 2, hit.ColumnIndex + 1);
            owner.RaiseCurrentCellActivating(new GridTableControlCurrentCellActivatingEventArgs(this, args));
            if (args.Cancel)
            {
                owner.KeepSelection(() => base.OnMouseDown(e));
                return;
            }
            owner.BatchSelection(() =>
            {
                base.OnMouseDown(e);
                if (args.ColIndex != hit.ColumnIndex + 1 && hit.RowIndex < RowCount)
                {
                    owner.MoveCurrentCell(hit.RowIndex, args.ColIndex - 1);
                }
            });
        }

        /// <summary>
        /// Reports the selection once after keyboard navigation.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            owner.BatchSelection(() => base.OnKeyDown(e));
        }

        /// <summary>
        /// Reports the selection once after keyboard navigation.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            bool processed = false;
            owner.BatchSelection(() => processed = base.ProcessDialogKey(keyData));
            return processed;
        }

        /// <summary>
        /// Raises TableControlCellClick for a click on a row (header clicks: OnColumnHeaderMouseClick).
        /// </summary>
        protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnCellMouseClick(e);
            if (e.RowIndex >= 0)
            {
                GridCellClickEventArgs args = new GridCellClickEventArgs(e.RowIndex + 2, e.ColumnIndex + 1, e);
                owner.RaiseCellClick(new GridTableControlCellClickEventArgs(this, args));
            }
        }

        /// <summary>
        /// Raises TableControlCellClick for a column header (row 1); a left click on a sortable
        /// column's header then sorts by it (again: reversed), unless the press resized a column.
        /// </summary>
        protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnColumnHeaderMouseClick(e);
            GridCellClickEventArgs args = new GridCellClickEventArgs(1, e.ColumnIndex + 1, e);
            owner.RaiseCellClick(new GridTableControlCellClickEventArgs(this, args));
            if (e.Button == MouseButtons.Left && !resizedDuringPress)
            {
                owner.SortByHeader(e.ColumnIndex);
            }
        }

        /// <summary>
        /// Raises TableControlCellDoubleClick.
        /// </summary>
        protected override void OnCellMouseDoubleClick(DataGridViewCellMouseEventArgs e)
        {
            base.OnCellMouseDoubleClick(e);
            GridCellClickEventArgs args = new GridCellClickEventArgs(e.RowIndex < 0 ? 1 : e.RowIndex + 2, e.ColumnIndex + 1, e);
            owner.RaiseCellDoubleClick(new GridTableControlCellClickEventArgs(this, args));
        }

        /// <summary>
        /// Reports a width change the grid did not make itself as the user's resize.
        /// </summary>
        protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            if (!owner.SettingWidths)
            {
                resizedDuringPress = true;
                owner.OnUserResizedColumn(e.Column.Index, e.Column.Width);
            }
        }

        /// <summary>
        /// Reports selection changes made by the user.
        /// </summary>
        protected override void OnSelectionChanged(EventArgs e)
        {
            base.OnSelectionChanged(e);
            owner.OnTableSelectionChanged();
        }

        /// <summary>
        /// Repaints everything on a scroll, since captions span the columns.
        /// </summary>
        protected override void OnScroll(ScrollEventArgs e)
        {
            base.OnScroll(e);
            Invalidate();
        }

        /// <summary>
        /// Lets the grid refit its columns to the new size.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            owner.RequestWidthLayout();
        }

        private void PaintHeader(DataGridViewCellPaintingEventArgs e)
        {
            if (e.ColumnIndex < owner.IndentColumnCount)
            {
                return;
            }
            GridTableCellStyleInfo style = GetTableViewStyleInfo(1, e.ColumnIndex + 1);
            if (style.CellType == GridCellTypeName.Image.ToString() && style.ImageList != null)
            {
                e.Paint(e.ClipBounds, DataGridViewPaintParts.Background | DataGridViewPaintParts.Border);
                DrawImage(e.Graphics, style, e.CellBounds);
                e.Handled = true;
            }
        }

        private void PaintCaption(DataGridViewCellPaintingEventArgs e, CaptionRow caption)
        {
            Graphics g = e.Graphics;
            Rectangle bounds = e.CellBounds;
            GridTableCellStyleInfo style = GetTableViewStyleInfo(e.RowIndex + 2, e.ColumnIndex + 1);
            using (SolidBrush back = new SolidBrush(style.BackColor))
            {
                g.FillRectangle(back, bounds);
            }
            using (Pen line = new Pen(GridColor))
            {
                g.DrawLine(line, bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);
            }

            int level = caption.ParentGroup.Level;
            int indent = owner.TableOptions.IndentWidth;
            int rowLeft = RowHeadersVisible ? RowHeadersWidth : 0;
            if (e.ColumnIndex == level)
            {
                Rectangle box = new Rectangle(bounds.Left + (bounds.Width - GlyphSize) / 2, bounds.Top + (bounds.Height - GlyphSize) / 2, GlyphSize - 1, GlyphSize - 1);
                g.FillRectangle(SystemBrushes.Window, box);
                g.DrawRectangle(SystemPens.ControlDark, box);
                int middleY = box.Top + box.Height / 2;
                int middleX = box.Left + box.Width / 2;
                g.DrawLine(SystemPens.ControlText, box.Left + 2, middleY, box.Right - 2, middleY);
                if (!caption.ParentGroup.IsExpanded)
                {
                    g.DrawLine(SystemPens.ControlText, middleX, box.Top + 2, middleX, box.Bottom - 2);
                }
            }

            // The caption runs across the row; each cell draws the part of it that falls inside.
            Rectangle textBounds = new Rectangle(rowLeft + (level + 1) * indent + 2, bounds.Top, Math.Max(1, ClientSize.Width - rowLeft - (level + 1) * indent - 2), bounds.Height - 1);
            if (style.Text != null && textBounds.IntersectsWith(bounds))
            {
                GraphicsState state = g.Save();
                g.IntersectClip(bounds);
                using (StringFormat format = DrawingTools.CreateFormat(StringAlignment.Near, ToStringAlignment(style.VerticalAlignment), StringTrimming.EllipsisCharacter, false))
                using (SolidBrush text = new SolidBrush(ForeColor))
                {
                    g.DrawString(style.Text, owner.ResolveFont(style.Font), text, textBounds, format);
                }
                g.Restore(state);
            }
        }

        private void PaintRecordCell(DataGridViewCellPaintingEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle bounds = e.CellBounds;
            if (e.ColumnIndex < owner.IndentColumnCount)
            {
                using (SolidBrush back = new SolidBrush(BackgroundColor))
                {
                    g.FillRectangle(back, bounds);
                }
                return;
            }

            GridTableCellStyleInfo style = GetTableViewStyleInfo(e.RowIndex + 2, e.ColumnIndex + 1);
            bool selected = (e.State & DataGridViewElementStates.Selected) != 0;
            Color backColor = selected ? DrawingTools.Blend(style.BackColor, owner.AlphaBlendSelectionColor) : style.BackColor;
            using (SolidBrush back = new SolidBrush(backColor))
            {
                g.FillRectangle(back, bounds);
            }
            using (Pen line = new Pen(GridColor))
            {
                g.DrawLine(line, bounds.Right - 1, bounds.Top, bounds.Right - 1, bounds.Bottom - 1);
                g.DrawLine(line, bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);
            }

            Rectangle content = new Rectangle(bounds.Left + 2, bounds.Top + 1, Math.Max(1, bounds.Width - 5), Math.Max(1, bounds.Height - 3));
            if (style.CellType == GridCellTypeName.Image.ToString())
            {
                DrawImage(g, style, bounds);
            }
            else if (style.CellType == GridCellTypeName.CheckBox.ToString())
            {
                int size = Math.Min(13, Math.Min(content.Width, content.Height));
                Rectangle box = new Rectangle(bounds.Left + (bounds.Width - size) / 2, VerticalPosition(content, size, style.VerticalAlignment), size, size);
                bool isChecked = style.CellValue is bool && (bool)style.CellValue;
                ControlPaint.DrawCheckBox(g, box, ButtonState.Flat | ButtonState.Inactive | (isChecked ? ButtonState.Checked : ButtonState.Normal));
            }
            else if (!string.IsNullOrEmpty(style.Text))
            {
                using (StringFormat format = DrawingTools.CreateFormat(StringAlignment.Near, ToStringAlignment(style.VerticalAlignment), style.Trimming, style.WrapText))
                using (SolidBrush text = new SolidBrush(ForeColor))
                {
                    g.DrawString(style.Text, owner.ResolveFont(style.Font), text, content, format);
                }
            }
        }

        /// <summary>
        /// Draws the style's image centred in the cell, shrunk to fit.
        /// </summary>
        private static void DrawImage(Graphics g, GridStyleInfo style, Rectangle bounds)
        {
            ImageList images = style.ImageList;
            if (images == null || style.ImageIndex < 0 || style.ImageIndex >= images.Images.Count)
            {
                return;
            }
            Size size = images.ImageSize;
            float scale = Math.Min(1f, Math.Min((bounds.Width - 2) / (float)size.Width, (bounds.Height - 2) / (float)size.Height));
            int width = Math.Max(1, (int)(size.Width * scale));
            int height = Math.Max(1, (int)(size.Height * scale));
            images.Draw(g, bounds.Left + (bounds.Width - width) / 2, bounds.Top + (bounds.Height - height) / 2, width, height, style.ImageIndex);
        }

        private static int VerticalPosition(Rectangle content, int height, GridVerticalAlignment alignment)
        {
            switch (alignment)
            {
                case GridVerticalAlignment.Middle:
                    return content.Top + (content.Height - height) / 2;
                case GridVerticalAlignment.Bottom:
                    return content.Bottom - height;
                default:
                    return content.Top;
            }
        }

        private static StringAlignment ToStringAlignment(GridVerticalAlignment alignment)
        {
            switch (alignment)
            {
                case GridVerticalAlignment.Middle:
                    return StringAlignment.Center;
                case GridVerticalAlignment.Bottom:
                    return StringAlignment.Far;
                default:
                    return StringAlignment.Near;
            }
        }
    }
}
