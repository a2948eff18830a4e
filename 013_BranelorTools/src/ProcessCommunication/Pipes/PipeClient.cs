using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace Branelor.ProcessCommunication.Pipes
{
    /// <summary>
    /// Connects to a <see cref="PipeServer"/> with the same <see cref="PipeServerConfig"/> and
    /// then carries the calls of its communicator: it writes to the server's In pipe and reads
    /// from its Out pipe.
    /// </summary>
    public class PipeClient : ConnectionBase
    {
        private readonly PipeServerConfig config;

        /// <summary>
        /// Creates the client.
        /// </summary>
        /// <param name="communicator">Sends and receives the calls.</param>
        /// <param name="config">The server's pipe names; its Timeout limits the wait for the
        /// server's pipes.</param>
        public PipeClient(BaseCommunicator communicator, PipeServerConfig config)
            : base(communicator, config.ApplicationName)
        {
            this.config = config;
        }

        /// <summary>
        /// Connects to the server's pipes and greets it.
        /// </summary>
        /// <param name="server">Machine of the server: "." (or "localhost", or this machine's
        /// name) for this one.</param>
        /// <returns>Success when connected; Timeout if no server was found in time; Failed on
        /// other errors; Rejected if the server is of another application.</returns>
        public async Task<enConnectionResult> Connect(string server = ".")
        {
            BeginConnect();
            string machine = PipeServerConfig.IsLocal(server) ? "." : server;
            NamedPipeClientStream output = null, input = null;
            try
            {
                output = new NamedPipeClientStream(machine, config.FullInPipeName, PipeDirection.Out, PipeOptions.Asynchronous);
                input = new NamedPipeClientStream(machine, config.FullOutPipeName, PipeDirection.In, PipeOptions.Asynchronous);
                int timeout = config.Timeout < 0 ? System.Threading.Timeout.Infinite : config.Timeout;
                await Task.Run(() =>
                {
                    output.Connect(timeout);
                    input.Connect(timeout);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                output?.Dispose();
                input?.Dispose();
                bool cancelled = IsClosed;
                Close(false);
                if (cancelled)
                    return enConnectionResult.Cancelled;
                return ex is TimeoutException ? enConnectionResult.Timeout : enConnectionResult.Failed;
            }
            return await Open(input, output).ConfigureAwait(false);
        }

        /// <summary>
        /// Nothing besides the streams is held.
        /// </summary>
        protected override void ReleaseResources()
        {
        }
    }
}
