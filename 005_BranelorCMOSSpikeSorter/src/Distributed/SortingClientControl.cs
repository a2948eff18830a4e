using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Branelor.CMOS.SpikeSorter.Distributed
{
    /// <summary>
    /// A tile showing one remote sorting client: its machine name, its state, the ROIs it is
    /// sorting and the load it last reported. The tile reads the client once a second.
    /// </summary>
    public class SortingClientControl : UserControl
    {
        private readonly SortingClient client;
        private readonly Timer refreshTimer;
        private Label labelHostname;
        private Label labelState;
        private Label labelLoad;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="client">The client to show.</param>
        public SortingClientControl(SortingClient client)
        {
            this.client = client;
            InitializeComponent();
            UpdateDisplay();

            refreshTimer = new Timer { Interval = 1000 };
            refreshTimer.Tick += (s, e) => UpdateDisplay();
            refreshTimer.Start();
            // The client list removes a tile without disposing it; the refresh stops then.
            ParentChanged += (s, e) => refreshTimer.Enabled = Parent != null;
        }

        /// <summary>
        /// Shows the client's current values.
        /// </summary>
        private void UpdateDisplay()
        {
            labelHostname.Text = client.Hostname + " (#" + client.ID + ")";

            string state = client.State.ToString();
            // The ROI indices are shown 1-based, as in the ROI progress tiles.
            var jobs = client.Jobs.Keys.OrderBy(x => x).Select(x => (x + 1).ToString()).ToList();
            if (jobs.Count > 0)
            {
                state += ": ROI " + string.Join(", ", jobs);
            }
            labelState.Text = state;
            labelState.ForeColor = client.State == SortingClient.enState.Busy ? Color.DarkGreen
                : client.State == SortingClient.enState.Disconnected ? Color.DarkRed : SystemColors.ControlText;

            var status = client.Status;
            labelLoad.Text = status == null
                ? "No status reported"
                : string.Format("CPU {0} %, memory {1} %, threads {2}/{3}", status.CpuLoadPercentage,
                    status.MemoryLoadPercentage, status.NumActiveThreads, status.NumTotalThreads);
        }

        private void InitializeComponent()
        {
            labelHostname = new Label { AutoSize = true, Location = new Point(6, 4), Font = new Font(DefaultFont, FontStyle.Bold) };
            labelState = new Label { AutoSize = true, Location = new Point(6, 22) };
            labelLoad = new Label { AutoSize = true, Location = new Point(6, 40) };
            SuspendLayout();
            Controls.Add(labelHostname);
            Controls.Add(labelState);
            Controls.Add(labelLoad);
            BorderStyle = BorderStyle.FixedSingle;
            Name = "SortingClientControl";
            Size = new Size(290, 60);
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Stops the refresh timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                refreshTimer?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
