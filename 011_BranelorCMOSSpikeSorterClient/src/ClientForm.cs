using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Branelor.CMOS.SpikeSorterClient
{
    /// <summary>
    /// The client's window: the log of the connection and of the sorted ROIs. Closing it ends the
    /// client.
    /// </summary>
    internal class ClientForm : Form
    {
        private readonly SorterClient client;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly ListBox listBoxLog;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="client">The client to run.</param>
        /// <param name="settingsFile">The settings file, shown in the log.</param>
        public ClientForm(SorterClient client, string settingsFile)
        {
            this.client = client;
            Text = "CMOS-MEA-Tools Spike Sorter Client";
            Size = new Size(600, 400);
            listBoxLog = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false, HorizontalScrollbar = true };
            Controls.Add(listBoxLog);
            listBoxLog.Items.Add("Settings: " + settingsFile);
            client.EvtLog += OnClientLog;
        }

        /// <summary>
        /// Starts serving the host once the window is shown.
        /// </summary>
        protected override async void OnShown(EventArgs e)
        {
            base.OnShown(e);
            await client.RunAsync(cancellation.Token);
        }

        /// <summary>
        /// Disconnects before the window closes.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            cancellation.Cancel();
            client.EvtLog -= OnClientLog;
            base.OnFormClosing(e);
        }

        private void OnClientLog(object sender, string line)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => OnClientLog(sender, line)));
                return;
            }
            listBoxLog.Items.Add(line);
            listBoxLog.TopIndex = Math.Max(0, listBoxLog.Items.Count - 1);
        }
    }
}
