/*
 * Shows the results of spike sorting in a user control with a sort and filter panel, a chip
 * overview, a unit list and a details area that holds either one unit or a comparison of several.
 * Toolbar clicks do no work here; they are raised as enCommand values through EvtControl, and the
 * host answers by calling SetState, SetMode, SetSortingResult, NotifyConsistencyUpdateFinished or
 * ShowSpikeCountMap. SetSortingResult subscribes to the collection's EvtViewChanged, and
 * HandleUnitCollectionChanged then redraws the panels and toolbar according to the kind of the
 * last change. Tag edits and rejections are applied to the collection, and tag edits are also
 * stored as commands in its history for undo and redo. SetState, SetMode, SetSortingResult, Clear
 * and NotifyConsistencyUpdateFinished re-invoke themselves on the UI thread when called from
 * another thread.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.SpikeSorter.Commands;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SpikeSorter.Properties;
using Branelor.CMOS.SpikeSorter.Settings;
using Convert = Branelor.Tools.Convert;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    public partial class SorterResultsView : UserControl
    {
        /// <summary>
        /// Raised for each toolbar or overview request that the host must carry out; the handlers
        /// here only send the command.
        /// </summary>
        public event EventHandler<ControlEventArgs> EvtControl;
        /// <summary>
        /// Raised with false when the unit panel reports a change that needs recomputation, and
        /// with true once NotifyConsistencyUpdateFinished has removed the rejected units.
        /// </summary>
        public event EventHandler<ConsistencyStateEventArgs> EvtConsistencyState;

        public enum enCommand
        {
            StartProcess,
            StopProcess,
            Settings,
            LoadFromXml,
            SaveToXml,
            LoadFromHdf5,
            Export,
            GetSpikeCountMap,
            RunConsistencyUpdate,
            RunRedundancyRemoval
        }

        /// <summary>
        /// Controls which toolbar buttons are enabled: Disabled turns the whole control off,
        /// ProcessData turns the update button into a stop button, and Idle allows the settings
        /// button and a new start.
        /// </summary>
        public enum enState
        {
            Idle,
            ProcessData,
            Disabled
        }

        public class ControlEventArgs : EventArgs
        {
            public enCommand Command { get; private set; }
            public ControlEventArgs(enCommand command) { Command = command; }
        }

        public class ConsistencyStateEventArgs : EventArgs
        {
            public bool UnitsAreConsistent { get; set; }
            public ConsistencyStateEventArgs(bool unitsAreConsistent) { UnitsAreConsistent = unitsAreConsistent; }
        }

        /// <summary>
        /// Passed only to the export dialog.
        /// </summary>
        readonly SettingsSpikeSorterCollection settings;

        /// <summary>
        /// Together with state and isRawDataAvailable, decides in EnableStartStopProcessButton
        /// whether the start/stop button can be used.
        /// </summary>
        enProcessingMode mode;
        enState state;

        /// <summary>
        /// Set by SetSortingResult; its SourceInfo.Duration is passed to the unit panel and the
        /// multi-unit panel.
        /// </summary>
        public IDataSource DataSource { get; set; } = null;
        /// <summary>
        /// Sorted list of the distinct tags found on any unit; it feeds the filter list and the tag
        /// dialog, and AddTag and RemoveTag keep it in step with the units.
        /// </summary>
        public List<string> UnitTags { get; set; } = null;
        /// <summary>
        /// Replaced in SetSortingResult, where the view handler is moved from the old collection to
        /// the new one.
        /// </summary>
        public AnalysisUnitCollection UnitCollection { get; private set; }

        /// <summary>
        /// Held by DrawUnitPanel and DrawMultiUnitPanel so that swapping the two panels in the
        /// details box does not interleave.
        /// </summary>
        readonly object updateLock = new object();
        private UnitPanel unitPanel;
        private SensorOverviewControl sensorOverview;
        private IUnitList unitList;
        private SortFilterControl sortFilter;
        /// <summary>
        /// Set when the overview asks for a spike-count map, so ShowSpikeCountMap accepts only the
        /// reply to that request.
        /// </summary>
        private bool waitForSpikeCountMap = false;
        /// <summary>
        /// Created here but not placed in any container until DrawMultiUnitPanel swaps it in for
        /// unitPanel.
        /// </summary>
        private MultiUnitPanel multiUnitPanel;
        private SettingsCMOSMea meaSettings = null;

        /// <summary>
        /// Builds the child controls in code and wires their events. The list, overview, filter and
        /// unit tool strip start disabled, and both detail panels start hidden, until
        /// SetSortingResult supplies a collection.
        /// </summary>
        public SorterResultsView(SettingsSpikeSorterCollection settings)
        {
            this.settings = settings;
            // Must run first, because the group boxes that the child controls are added to are
            // created here.
            InitializeComponent();
            UnitTags = new List<string>();

            unitPanel = new UnitPanel();
            unitPanel.Dock = DockStyle.Fill;
            unitPanel.Visible = false;
            unitPanel.EvtAddTag += OnUnitPanelAddNewTag;
            unitPanel.EvtRemoveTag += OnUnitPanelRemoveTag;
            unitPanel.EvtUpdateNeeded += OnUpdateNeeded;
            groupBoxUnitDetails.Controls.Add(unitPanel);

            unitList = new UnitListBoxControl();
            unitList.Control.Enabled = false;
            unitList.Control.Dock = DockStyle.Fill;
            unitList.EvtUnitAction += OnUnitListAction;
            groupBoxUnitList.Controls.Add(unitList.Control);
            // Brought to the front so the Fill-docked list is laid out after the bottom-docked
            // tool strip in the same group box and takes only the space that remains.
            unitList.Control.BringToFront();

            sensorOverview = new SensorOverviewControl();
            sensorOverview.Enabled = false;
            sensorOverview.Dock = DockStyle.Fill;
            sensorOverview.EvtOverlayChanged += OnSensorViewOverlayChanged;
            sensorOverview.EvtRequestSpikeCountBitmap += OnRequestSpikeCountMap;
            groupBoxOverview.Controls.Add(sensorOverview);

            sortFilter = new SortFilterControl();
            sortFilter.Enabled = false;
            sortFilter.Dock = DockStyle.Fill;
            sortFilter.EvtFilterChanged += OnFilterControlFilter;
            sortFilter.EvtSortChanged += OnFilterControlSort;
            sortFilter.EvtCropChanged += OnFilterControlCrop;
            groupBoxSort.Controls.Add(sortFilter);

            multiUnitPanel = new MultiUnitPanel();
            multiUnitPanel.Dock = DockStyle.Fill;
            multiUnitPanel.Visible = false;

            toolStripUnitCollection.Enabled = false;
        }

        /// <summary>
        /// Applies the processing state on the UI thread; the switch sets the control's Enabled
        /// flag, the settings and redundancy buttons, and the update button's icon, which shows
        /// stop while processing.
        /// </summary>
        public void SetState(enState newState)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetState(SetState), newState);
                return;
            }
            else
            {
                state = newState;
                switch (newState)
                {
                    case enState.Disabled:
                        Enabled = false;
                        toolStripButtonSettings.Enabled = false;
                        toolStripButtonRedundancyRemoval.Enabled = false;

                        toolStripButtonUpdate.Image = Resources.CMOS_MEA_Control_process;

                        unitPanel.SetDetectionThresholdMovable(false);
                        break;
                    case enState.Idle:
                        Enabled = true;
                        toolStripButtonSettings.Enabled = true;
                        // In Idle this button is enabled only if a collection exists and holds
                        // units; with no collection the lifted comparison against null yields
                        // false.
                        toolStripButtonRedundancyRemoval.Enabled = UnitCollection?.GetAllUnits().Count > 0;

                        toolStripButtonUpdate.Image = Resources.CMOS_MEA_Control_process;

                        unitPanel.SetDetectionThresholdMovable(isRawDataAvailable);
                        break;
                    case enState.ProcessData:
                        Enabled = true;
                        toolStripButtonSettings.Enabled = false;
                        toolStripButtonRedundancyRemoval.Enabled = false;

                        toolStripButtonUpdate.Image = Resources.CMOS_MEA_Control_stop_24;

                        unitPanel.SetDetectionThresholdMovable(false);
                        break;
                }
            }
            // Runs on the UI thread only, after the state has been applied, so it executes once
            // per call.
            EnableStartStopProcessButton();
        }

        /// <summary>
        /// Stores the processing mode; only Direct mode lets the update button start a run from
        /// Idle.
        /// </summary>
        public void SetMode(enProcessingMode mode)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetMode(SetMode), mode);
                return;
            }
            this.mode = mode;

            EnableStartStopProcessButton();
        }

        private bool isRawDataAvailable = false;
        /// <summary>
        /// Recomputes the start/stop button and the threshold flag at once, because both depend on
        /// raw data being present.
        /// </summary>
        public void SetRawDataAvailable(bool rawDataAvailable)
        {
            isRawDataAvailable = rawDataAvailable;
            EnableStartStopProcessButton();
        }

        private void EnableStartStopProcessButton()
        {
            // Runs after the switch in SetState, so it sets the threshold flag by the same rule
            // as the switch: raw data available and idle.
            unitPanel.SetDetectionThresholdMovable(isRawDataAvailable && state == enState.Idle);
            // Example: with raw data present, Idle and a mode other than Direct give false; with
            // raw data present, ProcessData gives true in any mode, so a run can always be
            // stopped; without raw data the result is false in every state.
            toolStripButtonUpdate.Enabled =
                isRawDataAvailable &&
                (state == enState.ProcessData || (state == enState.Idle && mode == enProcessingMode.Direct));
        }

        /// <summary>
        /// Installs a new sorting result and resets the views to it. The sorter is set before the
        /// list is filled and before View[0] is chosen, so the first unit selected is the first one
        /// in the current sort order.
        /// </summary>
        public void SetSortingResult(AnalysisUnitCollection sortedUnits, IDataSource dataSource, SettingsCMOSMea meaSettings)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetResult(SetSortingResult), sortedUnits, dataSource, meaSettings);
                return;
            }
            DataSource = dataSource;
            this.meaSettings = meaSettings;

            // Unsubscribed first so that a replaced collection no longer drives this view's
            // handlers.
            if (UnitCollection != null)
                UnitCollection.EvtViewChanged -= OnUnitCollectionChanged;

            UnitCollection = sortedUnits;
            UnitCollection.EvtViewChanged += OnUnitCollectionChanged;

            // With no units the new collection is kept and subscribed, and only the overview, the
            // list and the history are refreshed from it.
            if (UnitCollection.GetAllUnits().Count == 0)
            {
                unitPanel.Visible = false;
                sensorOverview.Initialize(meaSettings, UnitCollection);
                unitList.FillUnitList(UnitCollection);
                ClearHistory();
                return;
            }

            unitPanel.Visible = true;
            // True only when the source is no longer than the duration Convert.Time returns for "1
            // min".
            unitPanel.DrawSource = DataSource.SourceInfo.Duration <= Convert.Time("1 min");

            UnitCollection.SetSorter(sortFilter.Sorter);
            sensorOverview.Initialize(meaSettings, UnitCollection);
            unitList.FillUnitList(UnitCollection);
            UnitCollection.SelectUnits(new List<int>()); //select none to prevent later draw issues
            if (UnitCollection.View.Count > 0)
                UnitCollection.SelectUnit(UnitCollection.View[0].Index);

            // Rebuilt from the new units, so tags that only the previous collection used are
            // dropped; Distinct and OrderBy give the sorted, duplicate-free form that AddTag
            // keeps.
            UnitTags = sortedUnits.GetAllUnits().SelectMany(x => x.Unit.Tags).Distinct().OrderBy(x => x).ToList();
            sortFilter.Initialize(UnitCollection);
            sortFilter.UpdateFilterList(UnitTags, true);
            // Cleared because the stored commands refer by index to units of the previous
            // collection.
            ClearHistory();

            EnableUI(true);
            Enabled = true;
            unitPanel.SetDetectionThresholdMovable(isRawDataAvailable && state == enState.Idle);

            // A fresh result has nothing pending, so Apply Changes starts disabled; a rejection or
            // a change reported by the unit panel enables it again.
            toolStripButtonApplyChanges.Enabled = false;
            toolStripButtonRedundancyRemoval.Enabled = true;
        }

        /// <summary>
        /// Switches together all the controls that only work with a collection loaded.
        /// </summary>
        private void EnableUI(bool enabled)
        {
            sortFilter.Enabled = enabled;
            sensorOverview.Enabled = enabled;
            unitList.Control.Enabled = enabled;
            toolStripUnitCollection.Enabled = enabled;
            toolStripButtonExport.Enabled = enabled;
            toolStripButtonRedundancyRemoval.Enabled = enabled;
        }

        /// <summary>
        /// Clear all results for showing up new results.
        /// </summary>
        public void Clear()
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateAction(Clear));
                return;
            }

            // The collection is emptied in place rather than replaced, so its EvtViewChanged
            // subscription stays; the overview is re-initialized on the empty collection and the
            // whole control is disabled until new results arrive.
            if (UnitCollection != null)
            {
                UnitCollection.Clear();
                sensorOverview.Initialize(meaSettings, UnitCollection);
            }
            unitPanel.Visible = false;
            multiUnitPanel.Visible = false;
            Enabled = false;
        }

        private void OnUnitCollectionChanged(object sender, EventArgs e)
        {
            HandleUnitCollectionChanged();
        }

        /// <summary>
        /// Acts on the kind of the collection's last change. Example: after Select All on a view of
        /// 5 units, LastChange is Selection and numSelected is 5, so the single-unit branch is
        /// skipped and the multi-unit panel shows all 5; selecting one unit afterwards gives
        /// numSelected 1 and the single panel.
        /// </summary>
        private void HandleUnitCollectionChanged()
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateAction(HandleUnitCollectionChanged));
                return;
            }

            // Counted over View, not over every unit in the collection.
            int numSelected = UnitCollection.View.Count(x => x.Selected);
            if (UnitCollection.LastChange == AnalysisUnitCollection.enChangeType.Selection)
            {
                if (numSelected == 1)
                    DrawUnitPanel(UnitCollection.View.First(x => x.Selected));
            }
            else if (UnitCollection.LastChange == AnalysisUnitCollection.enChangeType.Rejection)
            {
                // Rejected units stay pending until the consistency update, so Apply Changes
                // becomes available here.
                toolStripButtonApplyChanges.Enabled = true;
            }
            else if (UnitCollection.LastChange == AnalysisUnitCollection.enChangeType.Filter)
            {
                sortFilter.SetDisplayedFilter(UnitCollection.CurrentFilter);
            }
            else if (UnitCollection.LastChange == AnalysisUnitCollection.enChangeType.Sort)
            {
                sortFilter.SetDisplayedSorter(UnitCollection.CurrentSorter);
            }

            // Rejection is excluded so that toggling the reject status of a multi-selection does
            // not redraw the comparison panel.
            if (numSelected > 1 && UnitCollection.LastChange != AnalysisUnitCollection.enChangeType.Rejection)
                DrawMultiUnitPanel(UnitCollection.View.Where(x => x.Selected).ToList());

            // Refreshed on every view change so the buttons follow the history.
            UpdateUndoRedoState();
            unitList.Control.Focus();
        }

        /// <summary>
        /// Shows one unit in the details box and swaps the multi-unit panel out if it is there.
        /// </summary>
        private void DrawUnitPanel(AnalysisUnit unit)
        {
            lock (updateLock)
            {
                unitPanel.Visible = true;
                long totalDuration = DataSource.SourceInfo.Duration;
                // A data source that reports a duration of zero falls back to the duration of the
                // unit's own source signal.
                if (totalDuration == 0)
                    totalDuration = unit.Unit.SourceSignal.Duration;

                unitPanel.Initialize(unit.Unit, totalDuration, unit.Index, meaSettings);
                if (groupBoxUnitDetails.Controls.Contains(multiUnitPanel))
                {
                    groupBoxUnitDetails.Controls.Remove(multiUnitPanel);
                    groupBoxUnitDetails.Controls.Add(unitPanel);
                    groupBoxUnitDetails.Text = "Unit Details";
                }
            }
        }

        /// <summary>
        /// Shows several units side by side and swaps the single unit panel out if it is there,
        /// renaming the box to match.
        /// </summary>
        private void DrawMultiUnitPanel(List<AnalysisUnit> units)
        {
            lock (updateLock)
            {
                multiUnitPanel.Visible = true;
                multiUnitPanel.SetUnits(units, DataSource.SourceInfo.Duration);
                if (groupBoxUnitDetails.Controls.Contains(unitPanel))
                {
                    groupBoxUnitDetails.Controls.Remove(unitPanel);
                    groupBoxUnitDetails.Controls.Add(multiUnitPanel);
                    groupBoxUnitDetails.Text = "Unit Comparison";
                }
            }
        }

        private void OnToolStripButtonSettingsClick(object sender, EventArgs e)
        {
            SendCommand(enCommand.Settings);
        }

        /// <summary>
        /// Raises EvtControl; with no subscriber the command is dropped.
        /// </summary>
        private void SendCommand(enCommand command)
        {
            EvtControl?.Invoke(this, new ControlEventArgs(command));
        }

        private void OnToolStripButtonSaveClick(object sender, EventArgs e)
        {
            SendCommand(enCommand.SaveToXml);
        }

        private void OnToolStripButtonLoadClick(object sender, EventArgs e)
        {
            SendCommand(enCommand.LoadFromXml);
        }

        /// <summary>
        /// Copies the overview's colour map, inversion and overlay onto the unit panel so both
        /// views use the same overlay.
        /// </summary>
        private void OnSensorViewOverlayChanged(object sender, SensorOverviewControl.OverlayChangedEventArgs e)
        {
            unitPanel.UpdateUnitColormap(e.ColorMap);
            unitPanel.UpdateUnitColormapInverted(e.Inverted);
            unitPanel.UpdateUnitOverlay(e.Overlay);
        }

        /// <summary>
        /// AddTag uses the list's current selection, while ToggleRejectStatus uses the units
        /// carried in the event.
        /// </summary>
        private void OnUnitListAction(object sender, UnitActionEventArgs e)
        {
            if (e.Action == UnitActionEventArgs.enUnitAction.AddTag)
                ShowAddTagDialog(unitList.GetSelectedUnits());
            else if (e.Action == UnitActionEventArgs.enUnitAction.ToggleRejectStatus)
                RejectUnits(e.Units);
        }

        /// <summary>
        /// Rejects selected units. If the state of the majority of units is 'rejected', the selected units will get unrejected instead.
        /// </summary>
        /// <param name="selectedUnits"></param>
        private void RejectUnits(List<AnalysisUnit> selectedUnits)
        {
            // Ties count as a minority of rejected units. Example: 4 selected with 2 rejected
            // gives 2 <= 2, so all 4 are rejected; 3 selected with 2 rejected gives 2 <= 1, which
            // is false, so all 3 are unrejected. An empty list yields true and an empty index
            // list.
            bool rejected = selectedUnits.Count(x => x.Rejected) <= selectedUnits.Count / 2;
            UnitCollection.RejectUnits(selectedUnits.Select(x => x.Index).ToList(), rejected);
        }

        private void ShowAddTagDialog(AnalysisUnit selectedUnit)
        {
            ShowAddTagDialog(new List<AnalysisUnit> { selectedUnit });
        }

        /// <summary>
        /// Opens the tag dialog at the mouse position or centred on screen; on OK the tag is
        /// applied and a TagCommand holding the unit indices is stored for undo and redo.
        /// </summary>
        private void ShowAddTagDialog(List<AnalysisUnit> selectedUnits, bool placeAtMousePosition = true)
        {
            DlgTag dlgTag = new DlgTag(UnitTags);
            if (placeAtMousePosition)
                dlgTag.Location = MousePosition;
            else
                dlgTag.StartPosition = FormStartPosition.CenterScreen;
            if (dlgTag.ShowDialog() == DialogResult.OK)
            {
                // The tag is applied here directly, before the command is put into the history.
                AddTag(selectedUnits, dlgTag.SelectedTag);

                TagCommand tagCommand = new TagCommand();
                tagCommand.IDs = selectedUnits.Select(x => x.Index).ToList();
                tagCommand.Tag = dlgTag.SelectedTag;
                tagCommand.AddTag = true;
                tagCommand.EvtExecuteTag += OnExecuteTag;
                AddToHistory(tagCommand);

                unitList.Control.Invalidate();
            }
        }

        /// <summary>
        /// Replays a stored TagCommand: the IDs are looked up again in the current collection, and
        /// the AddTag flag chooses between adding and removing.
        /// </summary>
        private void OnExecuteTag(object sender, TagCommand.TagEventArgs e)
        {
            if (e.AddTag)
                AddTag(UnitCollection.GetUnitsForIds(e.IDs), e.Tag);
            else
                RemoveTag(UnitCollection.GetUnitsForIds(e.IDs), e.Tag);
            unitList.Control.Invalidate();
        }

        /// <summary>
        /// Add specified tag to specified units.
        /// </summary>
        /// <param name="selectedUnits"></param>
        /// <param name="tag"></param>
        private void AddTag(List<AnalysisUnit> selectedUnits, string tag)
        {
            // A new tag is appended and the list re-sorted, which keeps UnitTags sorted and free
            // of duplicates; the filter list is refreshed only when the tag is actually new.
            if (!UnitTags.Contains(tag))
            {
                UnitTags.Add(tag);
                UnitTags.Sort();
                sortFilter.UpdateFilterList(UnitTags, true);
            }

            foreach (AnalysisUnit unit in selectedUnits)
            {
                // Units that already carry the tag are skipped, so replaying the command adds no
                // duplicates; the unit panel is updated only if it currently shows this unit.
                if (!unit.Unit.Tags.Contains(tag))
                {
                    unit.Unit.Tags.Add(tag);
                    if (unitPanel.Index == unit.Index)
                        unitPanel.AddTag(tag);
                }
            }
        }

        /// <summary>
        /// Remove specified tag from specified units.
        /// </summary>
        /// <param name="selectedUnits"></param>
        /// <param name="tag"></param>
        private void RemoveTag(List<AnalysisUnit> selectedUnits, string tag)
        {
            foreach (AnalysisUnit unit in selectedUnits)
            {
                if (unit.Unit.Tags.Contains(tag))
                {
                    unit.Unit.Tags.Remove(tag);
                    if (unitPanel.Index == unit.Index)
                        unitPanel.RemoveTag(tag);
                }
            }

            // The tag leaves UnitTags only when no unit in the whole collection, not just the
            // view, still carries it.
            if (!UnitCollection.GetAllUnits().Any(x => x.Unit.Tags.Contains(tag)))
            {
                UnitTags.Remove(tag);
                sortFilter.UpdateFilterList(UnitTags, true);
            }
        }

        /// <summary>
        /// In the Disabled state the click does nothing.
        /// </summary>
        private void OnToolStripButtonUpdateClick(object sender, EventArgs e)
        {
            if (state == enState.Idle)
                SendCommand(enCommand.StartProcess);
            else if (state == enState.ProcessData)
                SendCommand(enCommand.StopProcess);
        }

        private void OnFilterControlCrop(object sender, EventArgs e)
        {
            // The null-conditional calls in these three handlers turn filter events into no-ops
            // before any result is loaded. Cropping marks units as rejected; they are removed only
            // in NotifyConsistencyUpdateFinished.
            UnitCollection?.RejectUnits(sortFilter.Cropper, true);
        }

        private void OnFilterControlSort(object sender, EventArgs e)
        {
            UnitCollection?.SetSorter(sortFilter.Sorter);
        }

        private void OnFilterControlFilter(object sender, EventArgs e)
        {
            UnitCollection?.SetFilter(sortFilter.Filter);
        }

        /// <summary>
        /// Marks the unit as changed so Apply Changes has work to send, and tells the host that the
        /// units are no longer consistent.
        /// </summary>
        private void OnUpdateNeeded(object sender, UnitPanel.UpdateNeededEventArgs e)
        {
            UnitCollection.GetUnitForID(e.Index).HasChanged = true;
            toolStripButtonApplyChanges.Enabled = true;
            EvtConsistencyState?.Invoke(this, new ConsistencyStateEventArgs(false));
        }

        private void OnUnitPanelAddNewTag(object sender, UnitPanel.TagEventArgs e)
        {
            ShowAddTagDialog(UnitCollection.GetUnitForID(e.ID));
        }

        /// <summary>
        /// Removing a tag from the unit panel needs no dialog: the tag is removed at once and a
        /// removing TagCommand is stored for undo.
        /// </summary>
        private void OnUnitPanelRemoveTag(object sender, UnitPanel.TagEventArgs e)
        {
            RemoveTag(new List<AnalysisUnit> { UnitCollection.GetUnitForID(e.ID) }, e.Tag);

            TagCommand tagCommand = new TagCommand();
            tagCommand.IDs = new List<int> { e.ID };
            tagCommand.Tag = e.Tag;
            tagCommand.AddTag = false;
            tagCommand.EvtExecuteTag += OnExecuteTag;
            AddToHistory(tagCommand);
        }

        /// <summary>
        /// Sends the update only if at least one unit has HasChanged set.
        /// </summary>
        private void OnToolStripButtonApplyChangesClick(object sender, EventArgs e)
        {
            if (UnitCollection.GetAllUnits().Any(x => x.HasChanged))
                SendCommand(enCommand.RunConsistencyUpdate);
        }

        /// <summary>
        /// Called by the host after the consistency update. It removes the rejected units,
        /// reapplies the current sorter and filter to the units that remain, rebuilds the overview
        /// and list, and selects the first unit of the view.
        /// </summary>
        public void NotifyConsistencyUpdateFinished()
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateAction(NotifyConsistencyUpdateFinished));
                return;
            }

            List<int> idsToRemove = UnitCollection.GetAllUnits().Where(x => x.Rejected).Select(x => x.Index).ToList();
            UnitCollection.RemoveUnits(idsToRemove);
            UnitCollection.SetSorter(sortFilter.Sorter);
            UnitCollection.SetFilter(sortFilter.Filter);
            sensorOverview.Initialize(meaSettings, UnitCollection);
            unitList.FillUnitList(UnitCollection);

            UnitCollection.SelectUnits(new List<int>()); //select none to prevent later draw issues
            if (UnitCollection.View.Count > 0)
                UnitCollection.SelectUnit(UnitCollection.View[0].Index);

            toolStripButtonApplyChanges.Enabled = false;
            // Cleared because the stored tag commands may name units that were just removed.
            ClearHistory();

            EvtConsistencyState?.Invoke(this, new ConsistencyStateEventArgs(true));
        }

        private void OnRequestSpikeCountMap(object sender, EventArgs e)
        {
            waitForSpikeCountMap = true;
            SendCommand(enCommand.GetSpikeCountMap);
        }

        /// <summary>
        /// A bitmap that arrives without a pending request is ignored; the flag is reset so that a
        /// second bitmap for the same request is ignored too.
        /// </summary>
        public void ShowSpikeCountMap(Bitmap bm)
        {
            if (waitForSpikeCountMap)
            {
                sensorOverview.SetMap(bm, 1);
                waitForSpikeCountMap = false;
            }
        }

        /// <summary>
        /// All history changes go through these helpers so the undo and redo buttons stay in step.
        /// </summary>
        private void AddToHistory(ICommand command)
        {
            UnitCollection.History.Insert(command);
            UpdateUndoRedoState();
        }

        private void ClearHistory()
        {
            UnitCollection.History.Clear();
            UpdateUndoRedoState();
        }

        private void OnToolStripButtonUndoClick(object sender, EventArgs e)
        {
            UnitCollection.History.Undo();
            UpdateUndoRedoState();
        }

        /// <summary>
        /// Delegate types used when the public methods re-invoke themselves on the UI thread.
        /// </summary>
        private delegate void DelegateAction();
        private delegate void DelegateSetMode(enProcessingMode mode);
        private delegate void DelegateSetResult(AnalysisUnitCollection sortedUnits, IDataSource dataSource, SettingsCMOSMea meaSettings);
        private delegate void DelegateSetState(enState state);

        private void UpdateUndoRedoState()
        {
            toolStripButtonUndo.Enabled = UnitCollection.History.CanUndo();
            toolStripButtonRedo.Enabled = UnitCollection.History.CanRedo();
        }

        private void OnToolStripButtonRedoClick(object sender, EventArgs e)
        {
            UnitCollection.History.Redo();
            UpdateUndoRedoState();
        }

        /// <summary>
        /// Selects every unit in the current View, not every unit in the collection.
        /// </summary>
        private void OnToolStripButtonSelectAllClick(object sender, EventArgs e)
        {
            UnitCollection.SelectUnits(UnitCollection.View.Select(x => x.Index).ToList());
        }

        /// <summary>
        /// Follows the majority rule of RejectUnits, so the button either excludes or restores the
        /// selection; the list is invalidated so it redraws with the new status.
        /// </summary>
        private void OnToolStripButtonExcludeClick(object sender, EventArgs e)
        {
            List<AnalysisUnit> selectedUnits = unitList.GetSelectedUnits();
            RejectUnits(selectedUnits);
            unitList.Control.Invalidate();
        }

        private void OnToolStripButtonTagClick(object sender, EventArgs e)
        {
            List<AnalysisUnit> selectedUnits = unitList.GetSelectedUnits();
            ShowAddTagDialog(selectedUnits, false);
        }

        /// <summary>
        /// The Export command is sent only after the dialog closes with OK; cancelling sends
        /// nothing.
        /// </summary>
        private void OnToolStripButtonExportClick(object sender, EventArgs e)
        {
            DlgExport dlgExport = new DlgExport(settings);
            DialogResult res = dlgExport.ShowDialog();
            if (res == DialogResult.OK)
            {
                SendCommand(enCommand.Export);
            }
        }

        private void OnToolStripButtonRedundancyRemovalClick(object sender, EventArgs e)
        {
            SendCommand(enCommand.RunRedundancyRemoval);
        }
    }
}
