using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace Branelor.ProcessCommunication.Pipes
{
    /// <summary>
    /// Waits for one client on the named pipes of a <see cref="PipeServerConfig"/> and then
    /// carries the calls of its communicator. Several servers of the same names may exist; each
    /// connects one client, so a host that serves many clients starts a new server after each
    /// connection.
    /// </summary>
    public class PipeServer : ConnectionBase
    {
        private readonly PipeServerConfig config;
        private NamedPipeServerStream inPipe;
        private NamedPipeServerStream outPipe;
        private Task waitIn;
        private Task waitOut;

        /// <summary>
        /// Creates the server.
        /// </summary>
        /// <param name="communicator">Sends and receives the calls.</param>
        /// <param name="config">Pipe names and wait time.</param>
        public PipeServer(BaseCommunicator communicator, PipeServerConfig config)
            : base(communicator, config.ApplicationName)
        {
            this.config = config;
        }

        /// <summary>
        /// Creates the pipes and waits for a client to connect and greet.
        /// </summary>
        /// <param name="server">The machine: pipes are created on this one, so only ".",
        /// "localhost" or its name are accepted.</param>
        /// <returns>Success when connected; Timeout after the configured time; Cancelled if
        /// Close was called; Failed if the pipes cannot be created; Rejected for a client of
        /// another application.</returns>
        public async Task<enConnectionResult> Start(string server = ".")
        {
            BeginConnect();
            if (!PipeServerConfig.IsLocal(server))
            {
                Close(false);
                return enConnectionResult.Failed;
            }

            try
            {
                inPipe = new NamedPipeServerStream(config.FullInPipeName, PipeDirection.In,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                outPipe = new NamedPipeServerStream(config.FullOutPipeName, PipeDirection.Out,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                waitIn = inPipe.WaitForConnectionAsync();
                waitOut = outPipe.WaitForConnectionAsync();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is PlatformNotSupportedException)
            {
                Close(false);
                return enConnectionResult.Failed;
            }

            Task both = Task.WhenAll(waitIn, waitOut);
            if (config.Timeout >= 0 && await Task.WhenAny(both, Task.Delay(config.Timeout)).ConfigureAwait(false) != both)
            {
                bool cancelled = IsClosed;
                Close(false);
                return cancelled ? enConnectionResult.Cancelled : enConnectionResult.Timeout;
            }

            try
            {
                await both.ConfigureAwait(false);
            }
            catch (Exception)
            {
                if (!IsClosed)
                    Close(false);
                return enConnectionResult.Cancelled;
            }
            if (IsClosed)
                return enConnectionResult.Cancelled;

            NamedPipeServerStream input = inPipe, output = outPipe;
            inPipe = null;
            outPipe = null;
            return await Open(input, output).ConfigureAwait(false);
        }

        /// <summary>
        /// Ends a pending wait: the pipes cannot be closed while waiting under every runtime, so
        /// a pipe that no client has connected yet gets a short-lived connection from here first.
        /// </summary>
        protected override void ReleaseResources()
        {
            if (waitIn != null && !waitIn.IsCompleted)
                ConnectToSelf(config.FullInPipeName, PipeDirection.Out);
            if (waitOut != null && !waitOut.IsCompleted)
                ConnectToSelf(config.FullOutPipeName, PipeDirection.In);
            inPipe?.Dispose();
            outPipe?.Dispose();
            inPipe = null;
            outPipe = null;
        }

        private static void ConnectToSelf(string pipeName, PipeDirection direction)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", pipeName, direction))
                    client.Connect(500);
            }
            catch (Exception)
            {
                // Nothing is waiting any more.
            }
        }
    }
}
