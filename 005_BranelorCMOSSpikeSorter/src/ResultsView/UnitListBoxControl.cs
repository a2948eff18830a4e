/*
 * Presents an AnalysisUnitCollection's View in an owner-drawn, multi-select ListBox and keeps
 * selection in sync both ways. User selection is pushed to the collection with SelectUnits. The
 * collection's EvtViewChanged is handled on the UI thread and either updates selection, repaints
 * for rejection changes, or rebuilds the items. notifySelectionChanged is turned off while the
 * code changes the list's selection, so those changes do not echo back into the collection.
 * Delete/X, T and Ctrl+A are turned into unit actions or a select-all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.CMOS.Base;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    /// <summary>
    /// implements the interface to set the items of a list box to analysis units.
    /// </summary>
    class UnitListBoxControl : IUnitList, IDisposable
    {
        private ListBox listBox;
        /// <summary>
        /// Null until FillUnitList runs. Until then, the key handler does nothing.
        /// </summary>
        private AnalysisUnitCollection units;
        public Control Control { get { return listBox; } }
        public event EventHandler<UnitActionEventArgs> EvtUnitAction;

        /// <summary>
        /// Guards OnSelectedIndexChanged while selection is changed programmatically.
        /// </summary>
        private bool notifySelectionChanged = true;

        public UnitListBoxControl()
        {
            listBox = new ListBox();
            // Variable owner drawing makes the ListBox call MeasureItem (fixed 30 px) and DrawItem
            // for every row.
            listBox.DrawMode = DrawMode.OwnerDrawVariable;
            listBox.SelectionMode = SelectionMode.MultiExtended;
            listBox.MeasureItem += OnListBoxMeasureItem;
            listBox.DrawItem += OnListBoxDrawItem;
            listBox.SelectedIndexChanged += OnSelectedIndexChanged;
            listBox.PreviewKeyDown += OnListBoxKeyDown;
        }

        private void OnListBoxKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Keys act only when something is selected, a collection is set and SelectedIndex is
            // within View.
            if (listBox.SelectedIndices.Count > 0 && units != null && units.View.Count > listBox.SelectedIndex)
            {
                var selectedUnits = GetSelectedUnits();
                //toggle rejection status of selected units
                if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.X )
                {
                    // Rejection is toggled by whoever handles the event. Invalidate repaints the
                    // rows so the gray style updates.
                    EvtUnitAction?.Invoke(this, new UnitActionEventArgs(selectedUnits, UnitActionEventArgs.enUnitAction.ToggleRejectStatus));
                    listBox.Invalidate();
                }

                //add selected units to selected tag
                else if (e.KeyCode == Keys.T)
                {
                    EvtUnitAction?.Invoke(this, new UnitActionEventArgs(selectedUnits, UnitActionEventArgs.enUnitAction.AddTag));
                }

                //select all has been pressed in the unit table
                else if(e.Control && e.KeyCode == Keys.A)
                {
                    // Ctrl+A selects every unit in the current View, not just the selected ones.
                    // The change returns through EvtViewChanged.
                    units.SelectUnits(units.View.Select(x => x.Index).ToList());
                }
                
            }
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (notifySelectionChanged)
            {
                // Sends the complete current selection, by unit index, to the collection.
                units.SelectUnits(GetSelectedUnits().Select(x => x.Index).ToList());
            }
        }

        private void OnListBoxMeasureItem(object sender, MeasureItemEventArgs e)
        {
            // 30 px holds the two text lines drawn at top+5 and top+5+font height.
            e.ItemHeight = 30;
        }

        public List<AnalysisUnit> GetSelectedUnits()
        {
            var selectedItems = new List<AnalysisUnit>();
            foreach (var item in listBox.SelectedItems)
            {
                selectedItems.Add((AnalysisUnit)item);
            }

            return selectedItems;
        }

        private void OnListBoxDrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0)
            {
                return;
            }

            e.DrawBackground();

            //Draw border
            e.Graphics.DrawRectangle(Pens.Black, e.Bounds);

            //Draw unit text
            AnalysisUnit unit = (AnalysisUnit)listBox.Items[e.Index];
            // Shows the index as 1-based plus column and row. For example, Index 0 at column 3,
            // row 7 reads "1: (3,7)".
            string text = (unit.Index + 1).ToString() + ": (" + unit.Unit.Column.ToString() + "," + unit.Unit.Row.ToString() + ")";

            //Draw tag text
            string tagText = string.Empty;
            // Aggregate throws on an empty sequence, so tags are joined with ", " only when at
            // least one exists.
            if(unit.Unit.Tags.Count > 0)
            {
                tagText = unit.Unit.Tags.Aggregate((s, t) => { return s + ", " + t; });
            }            

            if (unit.Rejected)//graying out rejected units and tags
            {
                // Inset by one pixel so the gray fill does not cover the black border drawn above.
                var backgroundRectangle = new RectangleF(e.Bounds.Left + 1, e.Bounds.Top + 1, e.Bounds.Width - 1, e.Bounds.Height - 1);
                e.Graphics.FillRectangle(Brushes.Gray, backgroundRectangle);
                var position = new PointF(e.Bounds.Left + 5, e.Bounds.Top + 5);
                e.Graphics.DrawString(text, e.Font, Brushes.White, position);
                position = new PointF(e.Bounds.Left + 10, e.Bounds.Top + 5 + e.Font.Height);
                e.Graphics.DrawString(tagText, new Font(e.Font.FontFamily, e.Font.Size, FontStyle.Italic), Brushes.LightGray, position);

            }
            else//drawing unit and tag text
            {
                var position = new PointF(e.Bounds.Left + 5, e.Bounds.Top + 5);
                e.Graphics.DrawString(text, e.Font, Brushes.Black, position);
                position = new PointF(e.Bounds.Left + 10, e.Bounds.Top + 5 + e.Font.Height);
                e.Graphics.DrawString(tagText, new Font(e.Font.FontFamily, e.Font.Size, FontStyle.Italic), Brushes.DimGray, position);
            }

            e.DrawFocusRectangle();
        }

        public void FillUnitList(AnalysisUnitCollection units)
        {
            // Detaches from the previous collection so its changes no longer rebuild this list.
            if (this.units != null)
            {
                this.units.EvtViewChanged -= OnUnitsChanged;
            }

            this.units = units;
            this.units.EvtViewChanged += OnUnitsChanged;

            listBox.BeginUpdate();
            listBox.Items.Clear();
            foreach (var unit in units.View)
            {
                // Every unit in View is added, as a rebuild from a view change does; rejected
                // units are drawn grayed.
                listBox.Items.Add(unit);
            }
            listBox.EndUpdate();
        }

        private void OnUnitsChanged(object sender, EventArgs e)
        {
            HandleUnitsChanged();
        }

        private delegate void DelegateHandleChanged();

        private void HandleUnitsChanged()
        {
            // EvtViewChanged may be raised off the UI thread. The call is re-run on the ListBox's
            // thread and this invocation returns.
            if (listBox.InvokeRequired)
            {
                listBox.Invoke(new DelegateHandleChanged(HandleUnitsChanged));
                return;
            }

            // Selection changed.
            if (units.LastChange == AnalysisUnitCollection.enChangeType.Selection)
            {
                // Suppression keeps the items being selected here from firing SelectUnits back
                // into the collection.
                notifySelectionChanged = false;
                listBox.BeginUpdate();
                UpdateSelectedItems();
                listBox.EndUpdate();
                notifySelectionChanged = true;
                return;
            }

            // only redraw box when rejection changed
            if (units.LastChange == AnalysisUnitCollection.enChangeType.Rejection)
            {
                // Rejection only changes how rows are drawn, so a repaint is enough.
                listBox.Invalidate();
                return;
            }

            // default (filter or sort changed/unkown)
            listBox.BeginUpdate();
            listBox.Items.Clear();
            foreach (var unit in units.View)
            {
                listBox.Items.Add(unit);
            }

            // After a rebuild, the selection is restored from each unit's Selected flag without
            // notifying the collection.
            notifySelectionChanged = false;
            // Mark selected units in the list.
            foreach (var unit in units.View.FindAll(x => x.Selected))
            {
                listBox.SelectedItems.Add(unit);
            }
            notifySelectionChanged = true;
            listBox.EndUpdate();
        }

        /// <summary>
        /// Updates the selection state of the items in the list box.
        /// </summary>
        private void UpdateSelectedItems()
        {
            // First remove all selected items that should become deselected.
            List<AnalysisUnit> deselectedItems = new List<AnalysisUnit>();
            // Removals are gathered first, because changing SelectedItems while enumerating it
            // would break the loop.
            foreach (AnalysisUnit unit in listBox.SelectedItems)
            {
                if (!unit.Selected)
                {
                    deselectedItems.Add(unit);
                }
            }
            foreach (AnalysisUnit deselectedItem in deselectedItems)
            {
                listBox.SelectedItems.Remove(deselectedItem);
            }

            // Now select all items that are not yet in the list.
            foreach (var unit in units.View.FindAll(x => x.Selected))
            {
                // Only missing items are added, so items already selected are left unchanged.
                if (!listBox.SelectedItems.Contains(unit))
                {
                    listBox.SelectedItems.Add(unit);
                }
            }
        }

        public void Dispose()
        {
            // Disposes only the ListBox. Subscriptions to the collection are not removed here.
            listBox?.Dispose();
        }
    }
}
