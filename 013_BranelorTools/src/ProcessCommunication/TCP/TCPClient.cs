using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Branelor.ProcessCommunication.TCP
{
    /// <summary>
    /// Connects to a <see cref="TCPServer"/> and then carries the calls of its communicator.
    /// </summary>
    public class TCPClient : ConnectionBase
    {
        private readonly TcpServerConfig config;
        private TcpClient client;

        /// <summary>
        /// Creates the client.
        /// </summary>
        /// <param name="communicator">Sends and receives the calls.</param>
        /// <param name="config">The server's port and application name.</param>
        public TCPClient(BaseCommunicator communicator, TcpServerConfig config)
            : base(communicator, config.ApplicationName)
        {
            this.config = config;
        }

        /// <summary>
        /// Connects to the server and greets it.
        /// </summary>
        /// <param name="host">IP address or host name of the server.</param>
        /// <returns>Success when connected; Failed if the server cannot be reached; Cancelled
        /// if Close was called; Rejected if the server is of another application.</returns>
        public async Task<enConnectionResult> Connect(string host)
        {
            BeginConnect();
            try
            {
                client = new TcpClient { NoDelay = true };
                await client.ConnectAsync(host, config.Port).ConfigureAwait(false);
            }
            catch (Exception)
            {
                bool cancelled = IsClosed;
                Close(false);
                return cancelled ? enConnectionResult.Cancelled : enConnectionResult.Failed;
            }
            if (IsClosed)
                return enConnectionResult.Cancelled;
            NetworkStream stream = client.GetStream();
            return await Open(stream, stream).ConfigureAwait(false);
        }

        /// <summary>
        /// Closes the socket.
        /// </summary>
        protected override void ReleaseResources()
        {
            client?.Close();
        }
    }
}
