using System.Collections.Concurrent;
using System.Collections.Generic;
using Branelor.CMOS.Base;
using Branelor.ProcessCommunication;

namespace Branelor.CMOS.SpikeSorter.Distributed
{
    /// <summary>
    /// A connected remote sorting client: its connection, its state and the ROIs it is sorting.
    /// </summary>
    public class SortingClient
    {
        /// <summary>
        /// State of a client.
        /// </summary>
        public enum enState
        {
            Idle,
            Busy,
            Disconnected
        }

        /// <summary>
        /// A ROI sent to the client and not yet returned.
        /// </summary>
        public class Job
        {
            /// <summary>
            /// Index of the ROI in the sorting run.
            /// </summary>
            public int RoiIndex { get; set; }

            /// <summary>
            /// The ROI.
            /// </summary>
            public SpatialRoi Roi { get; set; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="communicator">The host side of the protocol with this client.</param>
        /// <param name="server">The connection (named pipe or TCP) to the client.</param>
        public SortingClient(ClientCommunicator communicator, ConnectionBase server)
        {
            Communicator = communicator;
            Server = server;
            State = enState.Idle;
        }

        /// <summary>
        /// ID of the client (that of its communicator).
        /// </summary>
        public int ID
        {
            get { return Communicator.ID; }
        }

        /// <summary>
        /// The host side of the protocol with this client.
        /// </summary>
        public ClientCommunicator Communicator { get; }

        /// <summary>
        /// The connection to the client.
        /// </summary>
        public ConnectionBase Server { get; }

        /// <summary>
        /// State of the client.
        /// </summary>
        public enState State { get; set; }

        /// <summary>
        /// The name of the client's machine, as it gave it when connecting.
        /// </summary>
        public string Hostname
        {
            get { return string.IsNullOrEmpty(Server?.RemoteHostname) ? "Client " + ID : Server.RemoteHostname; }
        }

        /// <summary>
        /// The load the client last reported (null before its first report).
        /// </summary>
        public ClientStatus Status { get; set; }

        /// <summary>
        /// The ROIs the client is sorting, by ROI index.
        /// </summary>
        public IDictionary<int, Job> Jobs { get; } = new ConcurrentDictionary<int, Job>();

        /// <summary>
        /// Records that a ROI was sent to the client.
        /// </summary>
        /// <param name="roiIndex">Index of the ROI in the sorting run.</param>
        /// <param name="roi">The ROI.</param>
        public void AddJob(int roiIndex, SpatialRoi roi)
        {
            Jobs[roiIndex] = new Job { RoiIndex = roiIndex, Roi = roi };
        }
    }
}
