/*
 * Shows one SortingClientControl for each sorting client known to a SorterClientManager, stacked
 * top-down in a scrolling panel. Clients already present are added once at construction, and later
 * connect and disconnect events add or remove controls. Both paths go through AddClient and
 * RemoveClient, which hand the work to the UI thread when called from another thread. The
 * clientControls dictionary ties each client ID to its control, so a disconnect can find the
 * control to remove. Finish detaches the event handlers and then shuts the manager down.
 */
using System.Linq;
using System.Windows.Forms;
using Branelor.CMOS.SpikeSorter.Distributed;

namespace Branelor.CMOS.SpikeSorter.RoiView
{
    public partial class RemoteSortingControl : UserControl
    {
        private readonly SorterClientManager clientManager;
        private delegate void DelegateClientAction(SortingClient client);
        /// <summary>
        /// Keyed by SortingClient.ID; holds exactly the controls currently in flowLayoutPanel.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, SortingClientControl> clientControls; 
        /// <summary>
        /// InitializeComponent must run before PopulateClients, because AddClient adds to
        /// flowLayoutPanel, which is null until then.
        /// </summary>
        public RemoteSortingControl( SorterClientManager clientManager)
        {
            this.clientControls = new System.Collections.Generic.Dictionary<int, SortingClientControl>();
            this.clientManager = clientManager;
            this.clientManager.EvtClientConnected += OnClientConnected;
            this.clientManager.EvtClientDisconnected += OnClientDisconnected;
            this.InitializeComponent();
            PopulateClients();
        }

        private void PopulateClients()
        {
            if (this.clientManager.Clients.Count > 0)
            {
                // Sorting by ID makes the top-down panel list clients in ascending ID order, for
                // example IDs 3, 1, 2 appear as 1, 2, 3.
                foreach (var kvp in this.clientManager.Clients.Values.OrderBy(x=>x.ID))
                {
                    AddClient(kvp);
                }
            }
        }

        /// <summary>
        /// Handlers are removed before clientManager.Finish, so disconnect events raised while it
        /// shuts down no longer reach this control.
        /// </summary>
        public void Finish()
        {
            this.clientManager.EvtClientConnected -= this.OnClientConnected;
            this.clientManager.EvtClientDisconnected -= this.OnClientDisconnected;
            clientManager.Finish();
        }

        private void OnClientDisconnected(object sender, SorterClientManager.ClientConnectionEventArgs e)
        {
            RemoveClient(e.SortingClient);
        }


        private void OnClientConnected(object sender, SorterClientManager.ClientConnectionEventArgs e)
        {
            AddClient(e.SortingClient);
        }

        private void AddClient(SortingClient client)
        {
            // Manager events may arrive on a worker thread. BeginInvoke queues this same method on
            // the UI thread and returns without waiting.
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateClientAction(AddClient), client);
                return;
            }
            
            var c = new SortingClientControl(client);
            // Dictionary.Add throws if a control for this ID is already registered.
            this.clientControls.Add(client.ID, c);
            flowLayoutPanel.Controls.Add(c);
        }


        private void RemoveClient(SortingClient client)
        {
            if (this.InvokeRequired)
            {
                BeginInvoke(new DelegateClientAction(RemoveClient), client);
                return;
            }

            // A disconnect for an ID that was never shown does nothing.
            if (this.clientControls.ContainsKey(client.ID))
            {
                this.flowLayoutPanel.Controls.Remove(this.clientControls[client.ID]);
                this.clientControls.Remove(client.ID);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        
    }
}
