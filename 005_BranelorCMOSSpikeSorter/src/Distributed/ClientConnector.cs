/*
 * Accepts sorting clients over a named pipe and TCP at the same time, and keeps the connected ones
 * in a dictionary keyed by their communicator ID. Start launches one accept loop per transport.
 * Each pass of a loop builds a fresh communicator and server, waits for one client, registers it
 * and raises EvtClientConnected. A Disconnected state from a registered server removes that
 * client. Stop only ends the loops, while Finish also closes every client and the pending servers.
 * The dictionary is locked on every access.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Branelor.ProcessCommunication;
using Branelor.ProcessCommunication.Pipes;
using Branelor.ProcessCommunication.TCP;

namespace Branelor.CMOS.SpikeSorter.Distributed {
    class ClientConnector : IDisposable {
        private readonly Dictionary<int, SortingClient> clients;
        private int nextId;
        private CancellationTokenSource cts;
        /// <summary>
        /// Holds the server that is still waiting for a client. When it is null, no accept loop for
        /// that transport is running, and Start checks this before launching one.
        /// </summary>
        private PipeServer currentPipeServer;
        private TCPServer currentTcpServer;

        public event EventHandler<ClientConnectionEventArgs> EvtClientConnected;
        public event EventHandler<ClientConnectionEventArgs> EvtClientDisconnected;
        public event EventHandler<ErrorEventArgs> EvtConnectionError;

        public ClientConnector() {
            clients = new Dictionary<int, SortingClient>();
        }

        public void Start() {
            // Running accept loops check the current source, so they keep accepting under the new
            // one.
            cts?.Cancel();
            cts = new CancellationTokenSource();
            if (currentPipeServer == null) {
                DoPipeConnection(cts.Token);
            }
            if (currentTcpServer == null) {
                DoTcpConnection(cts.Token);
            }
        }

        /// <summary>
        /// The loop condition reads the cts field, not token, so it follows whichever source Start
        /// created last. Each pass waits for one connection, and a start that fails is retried in
        /// the next pass.
        /// </summary>
        private async void DoPipeConnection(CancellationToken token) {
            var result = enConnectionResult.Failed;
            do {
                // Both loops share nextId; Interlocked keeps IDs distinct, and the value it returns
                // is the one used.
                int id = Interlocked.Increment(ref nextId);
                ClientCommunicator com = new ClientCommunicator(id);
                var config = new PipeServerConfig("CMOS-MEA-Tools", "AldaTroIn", "AldaTroOut", -1);
                currentPipeServer = new PipeServer(com, config);
                currentPipeServer.EvtState += OnServerState;
                // Because the loop awaits here, cancellation is only noticed after this Start
                // returns.
                result = await currentPipeServer.Start(".");

                if (result == enConnectionResult.Success) {
                    var client = new SortingClient(com, currentPipeServer) { State = SortingClient.enState.Idle };
                    lock (clients) {
                        clients.Add(com.ID, client);
                    }
                    EvtClientConnected?.Invoke(this, new ClientConnectionEventArgs(client, true));
                }
            } while (!cts.IsCancellationRequested);
            // After a successful last pass, the server belongs to the registered client, so only
            // the reference is dropped; otherwise the waiting server is closed. In both cases the
            // field ends up null, so Start can launch a new loop.
            if (result == enConnectionResult.Success) {
                currentPipeServer = null;
            }
            else {
                ClosePipeServer();
            }
        }

        /// <summary>
        /// Servers are matched by reference to registered clients, so state changes from a server
        /// that never got a client are ignored. Subscribers are told of the disconnect before the
        /// server is disposed and the entry removed.
        /// </summary>
        private void OnServerState(object sender, ProcessCommunication.StateEventArgs e) {
            if (e.State == ProcessCommunication.enState.Disconnected) {
                SortingClient client;
                lock (clients) {
                    client = clients.Values.FirstOrDefault(x => ReferenceEquals(x.Server, sender));
                }
                if (client != null) {
                    client.State = SortingClient.enState.Disconnected;
                    EvtClientDisconnected?.Invoke(this, new ClientConnectionEventArgs(client, false));

                    client.Server.Dispose();
                    lock (clients) {
                        clients.Remove(client.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the pipe loop, a Failed start closes the server, raises EvtConnectionError and
        /// ends this loop. Because the field is then null, a later Start tries the port again.
        /// </summary>
        private async void DoTcpConnection(CancellationToken token) {
            var result = enConnectionResult.Failed;
            do {
                int id = Interlocked.Increment(ref nextId);
                ClientCommunicator com = new ClientCommunicator(id);
                var config = new TcpServerConfig("CMOS-MEA-Tools", 56999);
                currentTcpServer = new TCPServer(com, config);
                currentTcpServer.EvtState += OnServerState;
                // IPAddress.Any makes the server listen on every local interface.
                result = await currentTcpServer.Start(IPAddress.Any.ToString());

                if (result == enConnectionResult.Success) {
                    var client = new SortingClient(com, currentTcpServer);
                    lock (clients) {
                        clients.Add(com.ID, client);
                    }
                    EvtClientConnected?.Invoke(this, new ClientConnectionEventArgs(client, true));
                }
                else if (result == enConnectionResult.Failed) {
                    CloseTcpServer();
                    EvtConnectionError?.Invoke(this, new ErrorEventArgs("Error setting up TCP connection: Port already in use?"));
                    return;
                }
            } while (!cts.IsCancellationRequested);
            if (result == enConnectionResult.Success) {
                currentTcpServer = null;
            }
            else {
                CloseTcpServer();
            }
        }

        public void Stop() {
            cts?.Cancel();
        }

        public void Finish() {
            cts?.Cancel();
            List<SortingClient> current;
            lock (clients) {
                // Copying the values lets OnServerState remove entries while the loop below runs,
                // without breaking the enumeration.
                current = clients.Values.ToList();
            }
            foreach (var client in current) {
                if (client != null) {
                    if (client.Server?.IsConnected == true) {
                        client.Server.Close(true);
                    }

                    client.Server?.Dispose();
                    client.Communicator.Finish();
                }
            }

            CloseTcpServer();
            ClosePipeServer();
        }

        private void ClosePipeServer() {
            try {
                // A failure while closing is only written to the console, so Dispose and the reset
                // to null still run.
                currentPipeServer?.Close(false);
            }
            catch (Exception ex) {
                Console.WriteLine("Error while closing Pipe server: " + ex.Message);
            }
            currentPipeServer?.Dispose();
            currentPipeServer = null;
        }

        private void CloseTcpServer() {
            try {
                currentTcpServer?.Close(false);
            }
            catch (Exception ex) {
                Console.WriteLine("Error while closing TCP server: " + ex.Message);
            }
            currentTcpServer?.Dispose();
            currentTcpServer = null;
        }

        /// <summary>
        /// Only the token source and the servers still waiting are disposed here; servers held by
        /// registered clients are handled by Finish or by their disconnect.
        /// </summary>
        public void Dispose() {
            cts?.Dispose();
            currentPipeServer?.Dispose();
            currentTcpServer?.Dispose();
        }

        public class ClientConnectionEventArgs : EventArgs {
            public ClientConnectionEventArgs(SortingClient sortingClient, bool connected) {
                SortingClient = sortingClient;
                Connected = connected;
            }
            public SortingClient SortingClient { get; set; }
            public bool Connected { get; set; }
        }

        public class ErrorEventArgs : EventArgs {
            public ErrorEventArgs(string message) {
                Message = message;
            }
            public string Message { get; set; }
        }
    }
}
