/*
 * List of the available filters, built from a LibModel's metadata. Double-click or Enter on an
 * item raises EvtItemDoubleClicked. Dragging an item out starts a copy drag, and an item from
 * another ListView dropped here raises EvtItemDroped with its index in that source list. Selecting
 * an item replaces InfoPanel's contents with a FilterInfo for it, so InfoPanel must be set before
 * the first selection.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.CMOS.Filter
{
    class LibView : ListView
    {
        delegate void DelegateSetModel(LibModel model);
        /// <summary>
        /// Null until SetModel is called; UpdateView does nothing while it is null.
        /// </summary>
        LibModel _libModel = null;
        public event Action<ListViewItem> EvtItemDoubleClicked;
        public event Action<int> EvtItemDroped;
        public Panel InfoPanel { get; set; }

        #region Init

        public LibView()
        {
            AllowDrop = true;
            DoubleBuffered = true;
            ItemDrag += OnItemDrag;
            MouseDoubleClick += OnDoubleClick;
            KeyUp += OnKeyUp;
            DragDrop += OnDragDrop;
            DragEnter += OnDragEnter;
            ItemSelectionChanged += OnItemSelectionChanged;

            Columns.Add(new ColumnHeader() { Text = "Name", Width = -2 });
            Columns.Add(new ColumnHeader() { Text = "Description", Width = 150 });
            Columns.Add(new ColumnHeader() { Text = "Author", Width = -2 });
            Columns.Add(new ColumnHeader() { Text = "Version", Width = -2 });
            // Mono spaces SmallIcon items by the narrowest column, so an auto-sized (-2) one overlaps them.
            foreach (ColumnHeader column in Columns)
            {
                // Raises every column to at least 140: an auto-size width of -2 becomes 140, and
                // the 150-wide Description column stays 150.
                column.Width = Math.Max(column.Width, 140);
            }
        }

        public void SetModel(LibModel model)
        {
            if (InvokeRequired)
            {
                // When called off the UI thread, it re-invokes itself there and returns.
                Invoke(new DelegateSetModel(SetModel), new object[] { model });
                return;
            }
            _libModel = model;
            UpdateView();
        }

        void UpdateView()
        {
            if (_libModel != null)
            {
                // The list is rebuilt from scratch on each call.
                Items.Clear();
                foreach (var meta in _libModel.GetFilterMeta())
                {
                    // Groups must already hold an entry at every GroupID, or the indexer throws
                    // ArgumentOutOfRangeException. Tag keeps the metadata for the info panel.
                    var newItem = new ListViewItem()
                    {
                        Name = meta.Name,
                        Text = meta.Name,
                        ImageIndex = meta.IconID,
                        Group = Groups[meta.GroupID],
                        ToolTipText = meta.Name,
                        Tag = meta
                    };
                    newItem.SubItems.Add(meta.ShortDescription);
                    newItem.SubItems.Add(meta.Author);
                    newItem.SubItems.Add(meta.Version.ToString());
                    Items.Add(newItem);
                }
            }
        }
        #endregion

        #region EventHandling

        void OnDoubleClick(object sender, MouseEventArgs eventArgs)
        {
            // A double-click on empty space finds no item and raises nothing.
            var item = GetItemAt(eventArgs.X, eventArgs.Y);
            if (item != null && EvtItemDoubleClicked != null)
            {
                EvtItemDoubleClicked(item);
            }
        }

        void OnItemDrag(object sender, ItemDragEventArgs e)
        {
            DoDragDrop(e.Item, DragDropEffects.Copy);
        }

        void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter && SelectedItems.Count > 0 && EvtItemDoubleClicked != null)
            {
                EvtItemDoubleClicked(SelectedItems[0]);
            }
        }

        void OnDragEnter(object sender, DragEventArgs e)
        {
            // Only items from another list get the Move effect. Items from this list leave the
            // effect untouched, and any other data is refused.
            if (e.Data.GetDataPresent(typeof(ListViewItem)))
            {
                if (((ListViewItem)e.Data.GetData(typeof(ListViewItem))).ListView != this)
                {
                    e.Effect = DragDropEffects.Move;
                }
            }
            else e.Effect = DragDropEffects.None;
        }

        void OnDragDrop(object sender, DragEventArgs e)
        {
            if (EvtItemDroped != null)
            {
                var data = (ListViewItem)e.Data.GetData(typeof(ListViewItem));
                // Drops of this list's own items are ignored. The index is the item's position in
                // its source list.
                if (data.ListView != this)
                {
                    EvtItemDroped(data.Index);
                }
            }
        }

        void OnItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Runs on both select and deselect, and each time shows the info of the item whose
            // selection changed.
            InfoPanel.Controls.Clear();
            var meta = (IFilterItemMeta)e.Item.Tag;
            var info = new FilterInfo();
            info.lbAuthor.Text = meta.Author;
            info.lbDescription.Text = meta.Description;
            info.lbVersion.Text = meta.Version.ToString();
            info.Dock = DockStyle.Fill;
            InfoPanel.Controls.Add(info);
        }
        #endregion
    }
}
