/*
 * Shows one region of interest's analysis status as a clickable card whose labels are refilled
 * from a RoiProgressInfo. The constructor subscribes to the info's EvtReset, so every property
 * assignment on the info calls Populate, which rewrites all labels at once from the current
 * values. The Get...String helpers turn the state and current action into caption and value text.
 * A click on any child of the card is forwarded as a single EvtClick with this control as sender.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Branelor.CMOS.SpikeSorter.RoiView
{
    public partial class RoiProgressControl : UserControl
    {
        public int Index { get { return roiInfo.Index; } }

        private readonly RoiProgressInfo roiInfo;
        public event EventHandler EvtClick;

        /// <summary>
        /// Subscribes, then builds the child controls and fills them once, so the card shows the
        /// info's values as of construction even if no property changes later.
        /// </summary>
        public RoiProgressControl(RoiProgressInfo roiInfo)
        {
            this.roiInfo = roiInfo;
            roiInfo.EvtReset += OnRoiInfoReset;
            InitializeComponent();
            Populate();
        }

        private void OnRoiInfoReset(object sender, EventArgs e)
        {
            Populate();
        }

        private delegate void DelegatePopulate();

        /// <summary>
        /// Rewrites every label from the info, not only the field that changed. EvtReset is raised
        /// on whatever thread assigned the property, so the call is re-posted to the UI thread with
        /// a blocking Invoke. ObjectDisposedException is swallowed because the control can be
        /// disposed between the IsDisposed check and the Invoke or the label writes.
        /// </summary>
        private void Populate()
        {
            try
            {
                if (IsDisposed) return;

                if (InvokeRequired)
                {
                    Invoke(new DelegatePopulate(Populate));
                    return;
                }
                labelRoi.Text = "ROI " + (roiInfo.Index + 1);
                labelSensors.Text = roiInfo.NumSensors + " Sensors";
                pictureBoxRoiColor.BackColor = roiInfo.Color;
                labelClientName.Text = roiInfo.ClientName;
                labelClientName.Visible = roiInfo.ShowClientName;
                labelClient.Visible = roiInfo.ShowClientName;
                // labelInProgress and labelElapsed act as captions whose wording follows the
                // state. For Pending, both captions and the time value are empty strings, so only
                // the action text "Analysis Pending" is shown.
                labelInProgress.Text = GetInProgressString(roiInfo.State);
                labelElapsed.Text = GetElapsedTimeString(roiInfo.State);
                labelTime.Text = GetTimeString();
                labelAction.Text = GetActionString();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private string GetInProgressString(RoiProgressInfo.enState state)
        {
            switch (state)
            {
                case RoiProgressInfo.enState.Pending:
                case RoiProgressInfo.enState.Finished:
                case RoiProgressInfo.enState.Error:
                    return "";
                case RoiProgressInfo.enState.InProgress:
                    return "In Progress:";
                default:
                    throw new ArgumentOutOfRangeException("state", state, null);
            }
        }

        private string GetElapsedTimeString(RoiProgressInfo.enState state)
        {
            switch (state)
            {
                case RoiProgressInfo.enState.Pending:
                    return "";
                case RoiProgressInfo.enState.Finished:
                case RoiProgressInfo.enState.Error:
                    return "Total Time:";
                case RoiProgressInfo.enState.InProgress:
                    return "Elapsed Time:";
                default:
                    throw new ArgumentOutOfRangeException("state", state, null);
            }
        }

        /// <summary>
        /// Minutes are not wrapped into hours: TotalMinutes is floored and only the Seconds
        /// component is added. For example, 1 h 5 min 7.8 s gives floor(65.13) = 65 and Seconds =
        /// 7, shown as "65:07".
        /// </summary>
        private string GetTimeString()
        {
            switch (roiInfo.State)
            {
                case RoiProgressInfo.enState.Pending:
                    return "";
                case RoiProgressInfo.enState.InProgress:
                case RoiProgressInfo.enState.Finished:
                case RoiProgressInfo.enState.Error:
                    return Math.Floor(roiInfo.TotalElapsedTime.TotalMinutes).ToString("00") + ":" + roiInfo.TotalElapsedTime.Seconds.ToString("00");
                default:
                    throw new ArgumentOutOfRangeException("State", roiInfo.State, null);
            }
        }

        /// <summary>
        /// The Finished text pluralises the unit count: 1 gives "Found 1 Unit", while 0 or 3 give
        /// "Found 0 Units" or "Found 3 Units".
        /// </summary>
        private string GetActionString()
        {
            switch (roiInfo.State)
            {
                case RoiProgressInfo.enState.Pending:
                    return "Analysis Pending";
                case RoiProgressInfo.enState.Finished:
                    return "Found " + roiInfo.NumUnits + " Unit" + ((roiInfo.NumUnits == 1) ? "" : "s");
                case RoiProgressInfo.enState.Error:
                    return "Error!";
                case RoiProgressInfo.enState.InProgress:
                    return GetCurrentActionString(roiInfo.CurrentAction);
                default:
                    throw new ArgumentOutOfRangeException("State", roiInfo.State, null);
            }
        }

        private string GetCurrentActionString(RoiProgressInfo.enCurrentAction action)
        {
            switch (action)
            {
                case RoiProgressInfo.enCurrentAction.None:
                    return "";
                case RoiProgressInfo.enCurrentAction.PCA:
                    return "Computing PCA";
                case RoiProgressInfo.enCurrentAction.PCAProjection:
                    return "PCA Projection";
                case RoiProgressInfo.enCurrentAction.ICA:
                    return "Computing ICA";
                case RoiProgressInfo.enCurrentAction.UnitIdentification:
                    return "Identifying Units";
                default:
                    throw new ArgumentOutOfRangeException("action", action, null);
            }
        }

        /// <summary>
        /// The designer wires this handler to every panel, table, label and the colour box. A click
        /// on any part of the card therefore raises EvtClick with the control itself as sender, not
        /// the child that was clicked.
        /// </summary>
        private void OnControlClick(object sender, EventArgs e)
        {
            EvtClick?.Invoke(this, EventArgs.Empty);
        }
    }
}
