using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Branelor.ProcessCommunication.TCP
{
    /// <summary>
    /// Accepts one client on the port of a <see cref="TcpServerConfig"/> and then carries the
    /// calls of its communicator. The port is listened on only until a client is accepted, so a
    /// host that serves many clients starts a new server after each connection (under Mono and
    /// .NET the port can be bound again while earlier connections are open, but not while
    /// another listener holds it).
    /// </summary>
    public class TCPServer : ConnectionBase
    {
        private readonly TcpServerConfig config;
        private TcpListener listener;
        private TcpClient client;

        /// <summary>
        /// Creates the server.
        /// </summary>
        /// <param name="communicator">Sends and receives the calls.</param>
        /// <param name="config">Port and application name.</param>
        public TCPServer(BaseCommunicator communicator, TcpServerConfig config)
            : base(communicator, config.ApplicationName)
        {
            this.config = config;
        }

        /// <summary>
        /// Listens on the given local address and waits for a client to connect and greet.
        /// </summary>
        /// <param name="ipAddress">Local address to listen on, e.g. "0.0.0.0" for all or
        /// "127.0.0.1".</param>
        /// <returns>Success when connected; Failed if the address is invalid or the port is in
        /// use; Cancelled if Close was called; Rejected for a client of another
        /// application.</returns>
        public async Task<enConnectionResult> Start(string ipAddress)
        {
            BeginConnect();
            if (!IPAddress.TryParse(ipAddress, out IPAddress address))
            {
                Close(false);
                return enConnectionResult.Failed;
            }

            TcpClient accepted;
            try
            {
                listener = new TcpListener(address, config.Port);
                listener.Start(1);
            }
            catch (SocketException)
            {
                Close(false);
                return enConnectionResult.Failed;
            }

            try
            {
                accepted = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                bool cancelled = IsClosed;
                Close(false);
                return cancelled ? enConnectionResult.Cancelled : enConnectionResult.Failed;
            }
            finally
            {
                StopListening();
            }

            client = accepted;
            if (IsClosed)
            {
                accepted.Close();
                return enConnectionResult.Cancelled;
            }
            accepted.NoDelay = true;
            NetworkStream stream = accepted.GetStream();
            return await Open(stream, stream).ConfigureAwait(false);
        }

        /// <summary>
        /// Stops listening and closes the socket.
        /// </summary>
        protected override void ReleaseResources()
        {
            StopListening();
            client?.Close();
        }

        private void StopListening()
        {
            TcpListener current = listener;
            listener = null;
            try
            {
                current?.Stop();
            }
            catch (SocketException)
            {
            }
        }
    }
}
