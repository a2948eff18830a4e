/*
 * Lists UnitInfo entries and reports the user's selection and Delete key presses through two
 * events, leaving removal to subscribers. Each public method re-enters itself on the UI thread
 * through Invoke when called from another thread. The notify flag mutes EvtSelectionChanged during
 * changes made in code. Clear and RemoveItem switch it off, and SelectSource sets it for one
 * selection. SetState enables or disables the whole control based on the view's state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Branelor.CMOS.Base;

namespace Branelor.CMOS.NetworkExplorer
{
    public partial class SelectionListControl : UserControl
    {
        /// <summary>
        /// Carries the affected unit; Selected is null when the list has no selection.
        /// </summary>
        public class SelectionEventArgs : EventArgs
        {
            public SelectionEventArgs(UnitInfo selected)
            {
                Selected = selected;
            }

            public UnitInfo Selected { get; set; }
        }

        /// <summary>
        /// Raised on a selection change only while notify is true.
        /// </summary>
        public event Action<SelectionEventArgs> EvtSelectionChanged;
        /// <summary>
        /// Raised when Delete is pressed with an item selected; the control does not remove it, so
        /// a subscriber has to call RemoveItem.
        /// </summary>
        public event Action<SelectionEventArgs> EvtRemoveItem;
        /// <summary>
        /// When false, selection changes are not forwarded to EvtSelectionChanged.
        /// </summary>
        bool notify = true;

        public SelectionListControl()
        {
            InitializeComponent();
            listBox.PreviewKeyDown += OnListBoxPreviewKeyDown;
        }

        private void OnListBoxPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if(e.KeyCode == Keys.Delete)
            {
                if(listBox.SelectedItem != null)
                {
                    if (EvtRemoveItem != null)
                    {
                        EvtRemoveItem(new SelectionEventArgs((UnitInfo)listBox.SelectedItem));
                    }
                }
            }
        }

        private delegate void DelegateSetState(NetworkExplorerView.enState state);
        public void SetState(NetworkExplorerView.enState state)
        {
            if (this.InvokeRequired)
            {
                // Invoke blocks until the call runs on the UI thread, where InvokeRequired is
                // false.
                this.Invoke(new DelegateSetState(SetState), new object[] { state });
                return;
            }

            // Disabled while processing, extracting footprints or disabled; enabled while idle or
            // playing a movie; any other state leaves Enabled unchanged.
            if (state == NetworkExplorerView.enState.ProcessData)
            {
                this.Enabled = false;
            }
            else if(state == NetworkExplorerView.enState.ExtractFootprints)
            {
                this.Enabled = false;
            }
            else if (state == NetworkExplorerView.enState.PlayMovie)
            {
                this.Enabled = true;
            }
            else if (state == NetworkExplorerView.enState.Idle)
            {
                this.Enabled = true;
            }
            else if (state == NetworkExplorerView.enState.Disabled)
            {
                this.Enabled = false;
            }
        }

        private void OnListBoxMeasureItem(object sender, MeasureItemEventArgs e)
        {
            e.ItemHeight = 20;
        }

        private void OnListBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // The cast yields null when no item is selected.
            UnitInfo selected = (UnitInfo)listBox.SelectedItem;

            if (notify)
            {
                if (EvtSelectionChanged != null)
                {
                    EvtSelectionChanged(new SelectionEventArgs(selected));
                }
            }
        }

        private delegate void DelegateFillList(List<UnitInfo> infos);
        public void FillList(List<UnitInfo> infos)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateFillList(FillList), new object[] { infos });
                return;
            }

            listBox.BeginUpdate();
            listBox.Items.Clear();
            foreach (var info in infos)
            {
                listBox.Items.Add(info);
            }
            listBox.EndUpdate();
            // Selecting the first item raises EvtSelectionChanged, because notify is true here.
            if (infos.Count > 0)
            {
                listBox.SelectedIndex = 0;
            }
        }

        private delegate void DelegateSelect(UnitInfo info, bool notify);
        public void SelectSource(UnitInfo info, bool notify = true)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSelect(SelectSource), new object[] { info, notify });
                return;
            }

            // Units not in the list are ignored.
            if (listBox.Items.Contains(info))
            {
                // The previous flag is saved and restored, so a call made from RemoveItem returns
                // notify to false afterwards.
                var lastnotify = this.notify;
                this.notify = notify;
                listBox.SelectedItem = info;
                this.notify = lastnotify;
            }
        }

        private delegate void DelegateClear();
        public void Clear()
        {
            if(this.InvokeRequired)
            {
                this.Invoke(new DelegateClear(Clear));
                return;
            }
            // Clearing can drop the selection; muting here keeps that from raising
            // EvtSelectionChanged.
            notify = false;
            listBox.Items.Clear();
            notify = true;
        }

        private delegate void DelegateRemoveItem(UnitInfo info);
        public void RemoveItem(UnitInfo info)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateRemoveItem(RemoveItem), new object[] { info });
                return;
            }
            // Removing the selected item can change the selection; with notify false that change
            // is not reported.
            notify = false;
            if (listBox.Items.Contains(info))
            {
                int ind = listBox.Items.IndexOf(info);
                listBox.Items.Remove(info);
                if(listBox.Items.Count > 0)
                {
                    // Wraps to the first item when the removed one was last; e.g. removing index 2
                    // of 3 leaves 2 items, so item 0 is selected.
                    if (ind >= listBox.Items.Count)
                    {
                        SelectSource((UnitInfo)listBox.Items[0]);
                    }
                    else
                    {
                        // SelectSource uses its default notify of true, so the new selection is
                        // reported even inside this muted block.
                        SelectSource((UnitInfo)listBox.Items[ind]);
                    }
                }
                else
                {
                    SelectSource(new UnitInfo(-1));
                }
            }
            notify = true;
        }
    }
}
