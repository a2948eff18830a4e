/*
 * Shows a PipeModel's filters as an owner-drawn strip of icon tiles and lets the user build the
 * chain by drag and drop. Dropping a tile from another list view inserts a new filter, and
 * dropping one of the strip's own tiles moves that filter. Every change to the model's PipeData
 * rebuilds all tiles and resizes the strip. Selecting a tile shows that filter's config through
 * the model, deselecting hides it, and Delete removes the selected filter. The handlers
 * dereference the model, so SetModel must be called before any drop, key or selection event
 * arrives.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.Filter
{
    public class PipeView : ListView
    {
        /// <summary>
        /// Both lists are indexed by each filter's Meta.IconID. FocusImageList is used for selected
        /// tiles.
        /// </summary>
        public ImageList NormalImageList;

        public ImageList FocusImageList;

        private PipeModel _pipeModel;

        public PipeView()
        {
            AllowDrop = true;
            DoubleBuffered = true;
            OwnerDraw = true;
            // Compares items by their current index, so a sort leaves the order in which they were
            // inserted.
            ListViewItemSorter = new ListViewIndexComparer();
            Scrollable = false;

            DrawItem += DrawItemFunc;
            DragEnter += OnDragEntered;
            DragDrop += OnDragDrop;
            DragOver += OnDragOver;
            DragLeave += OnDragLeave;
            ItemDrag += OnItemDrag;
            ItemSelectionChanged += OnItemSelectionChanged;
            KeyDown += OnKeyDown;
        }

        private class ListViewIndexComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                return ((ListViewItem)x).Index - ((ListViewItem)y).Index;
            }
        }

        internal void SetModel(PipeModel model)
        {
            if(InvokeRequired)
            {
                Invoke(new DelegateSetModel(SetModel), model);
                return;
            }

            // Unhooks the previous model so its changes no longer rebuild this view.
            if(_pipeModel != null)
            {
                _pipeModel.PipeData.CollectionChanged -= OnPipeModelPipeDataCollectionChanged;
            }

            _pipeModel = model;
            // Builds tiles for the new model's current contents before listening for its changes.
            OnPipeModelPipeDataCollectionChanged(this, new EventArgs());

            model.PipeData.CollectionChanged += OnPipeModelPipeDataCollectionChanged;
        }

        private delegate void DelegateOnPipeModelPipeDataCollectionChanged(object sender, EventArgs eventArgs);

        private void OnPipeModelPipeDataCollectionChanged(object sender, EventArgs eventArgs)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateOnPipeModelPipeDataCollectionChanged(OnPipeModelPipeDataCollectionChanged), sender, eventArgs);
                return;
            }

            Items.Clear();
            foreach(var item in _pipeModel.PipeData)
            {
                var listItem = new ListViewItem
                {
                    Text = item.Meta.Name,
                    ImageIndex = item.Meta.IconID,
                    ToolTipText = item.Meta.Name
                };

                Items.Add(listItem);
            }

            if(_pipeModel.PipeData.Count > 0)
            {
                // The width is one tile more than the filter count. For example, 4 filters with
                // 80-pixel tiles give 400 pixels, and an empty chain gets a single tile's width.
                Size = new Size(TileSize.Width * (_pipeModel.PipeData.Count + 1), 0);
            }
            else
            {
                Size = new Size(TileSize.Width, 0);
            }
            
        }

        private void DrawItemFunc(object sender, DrawListViewItemEventArgs e)
        {
            if (e.Item.Selected)
            {
                e.Graphics.DrawImage(FocusImageList.Images[e.Item.ImageIndex], e.Bounds.Location);
            }
            else
            {
                e.Graphics.DrawImage(NormalImageList.Images[e.Item.ImageIndex], e.Bounds.Location);
            }
        }

        private void OnDragEntered(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(ListViewItem)))
            {
                e.Effect = DragDropEffects.All;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        private void OnDragDrop(object sender, DragEventArgs e)
        {
            // A drop onto an empty strip goes to index 0. Otherwise the drop needs an insertion
            // mark set by OnDragOver, or it is ignored.
            int index = InsertionMark.Index;
            if (Items.Count == 0)
            {
                index = 0;
            }
            else if (index == -1)
            {
                return;
            }

            // A mark after an item shifts the position one to the right. For example, a drop on
            // the right half of tile 2 inserts at 3.
            if (InsertionMark.AppearsAfterItem && Items.Count > 0)
            {
                index++;
            }

            var item = (ListViewItem)e.Data.GetData(typeof(ListViewItem));
            int old = item.Index;
            // A clone is inserted because the dragged item may belong to another ListView, and one
            // item cannot sit in two lists.
            var copy = (ListViewItem)item.Clone();
            // Mono's Clone keeps the selection, which would show a config the model does not hold yet.
            copy.Selected = false;
            Items.Insert(index, copy);

            if (item.ListView == this)
            {
                // For a move, the same filter object is taken out and put back, so its settings
                // survive.
                var filter = _pipeModel.PipeData[old];
                _pipeModel.RemoveAt(old);
                // Removing the old entry shifts later positions down by one. For example, moving
                // tile 1 to index 4 places it at 3.
                if (index > old)
                {
                    index--;
                }

                _pipeModel.PipeData.Insert(index, filter);
                item.Remove();
            }
            else
            {
                // A tile from another list carries its filter's IFilterItemMeta in Tag. Its Guid
                // makes the model create a new filter.
                _pipeModel.Insert(index, ((IFilterItemMeta)item.Tag).Guid);
            }
            // The model edits above rebuilt every tile, so this selects the rebuilt tile at index,
            // which shows its config through OnItemSelectionChanged.
            Items[index].Selected = true;
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            Point point = PointToClient(new Point(e.X, e.Y));
            int index = InsertionMark.NearestIndex(point);

            if (index > -1)
            {
                Rectangle itemBounds = GetItemRect(index);
                // A pointer on the right half of a tile puts the mark after that tile.
                if (point.X > itemBounds.Left + (itemBounds.Width / 2))
                {
                    InsertionMark.AppearsAfterItem = true;
                }
                else
                {
                    InsertionMark.AppearsAfterItem = false;
                }
            }

            InsertionMark.Index = index;
        }

        private void OnDragLeave(object sender, EventArgs e)
        {
            // Clears the mark, so a later drop without a fresh DragOver is ignored unless the
            // strip is empty.
            InsertionMark.Index = -1;
        }

        private void OnItemDrag(object sender, ItemDragEventArgs e)
        {
            // DoDragDrop blocks until the drag ends, so the code below runs after the drop has
            // been handled.
            DoDragDrop(e.Item, DragDropEffects.Move);
            // Mono's inner item control misses the release that ends the drag and keeps the dragged tile
            // as clicked; a later click on the strip's empty end would then focus a tile that is gone.
            var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            // When no item_control field exists, reflection yields null and nothing more is done.
            var inner = typeof(ListView).GetField("item_control", flags)?.GetValue(this);
            if (inner != null)
            {
                typeof(Control).GetMethod("OnMouseUp", flags).Invoke(inner, new object[] { new MouseEventArgs(MouseButtons.None, 0, -1, -1, 0) });
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (SelectedItems.Count > 0)
            {
                if (e.KeyCode == Keys.Delete)
                {
                    // Only the first selected tile is removed. The model hides its config, and the
                    // change rebuilds the strip.
                    _pipeModel.RemoveAt(SelectedItems[0].Index);
                }
            }
        }

        private void OnItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            if (e.IsSelected)
            {
                _pipeModel.ShowConfig(e.ItemIndex);
            }
            else
            {
                _pipeModel.HideConfig();
            }
        }

        private delegate void DelegateSetModel(PipeModel model);
    }
}
