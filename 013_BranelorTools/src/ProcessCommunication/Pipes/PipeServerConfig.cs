namespace Branelor.ProcessCommunication.Pipes
{
    /// <summary>
    /// Settings of a named-pipe connection, shared by the server and the clients that connect to
    /// it. The connection uses two one-way pipes named after the application: the server reads
    /// from the In pipe and writes to the Out pipe.
    /// </summary>
    public class PipeServerConfig
    {
        /// <summary>
        /// Creates the settings.
        /// </summary>
        /// <param name="applicationName">Application name; it prefixes the pipe names, and both
        /// sides must give the same.</param>
        /// <param name="inPipeName">Name of the pipe the server reads from.</param>
        /// <param name="outPipeName">Name of the pipe the server writes to.</param>
        /// <param name="timeout">How long to wait for the other side to connect, in ms; -1 waits
        /// without limit.</param>
        public PipeServerConfig(string applicationName, string inPipeName, string outPipeName, int timeout)
        {
            ApplicationName = applicationName;
            InPipeName = inPipeName;
            OutPipeName = outPipeName;
            Timeout = timeout;
        }

        /// <summary>
        /// Application name; both sides must give the same.
        /// </summary>
        public string ApplicationName { get; }

        /// <summary>
        /// Name of the pipe the server reads from.
        /// </summary>
        public string InPipeName { get; }

        /// <summary>
        /// Name of the pipe the server writes to.
        /// </summary>
        public string OutPipeName { get; }

        /// <summary>
        /// How long to wait for the other side to connect, in ms; -1 waits without limit.
        /// </summary>
        public int Timeout { get; }

        /// <summary>
        /// Full system name of the In pipe: "application.inPipe".
        /// </summary>
        internal string FullInPipeName => ApplicationName + "." + InPipeName;

        /// <summary>
        /// Full system name of the Out pipe: "application.outPipe".
        /// </summary>
        internal string FullOutPipeName => ApplicationName + "." + OutPipeName;

        /// <summary>
        /// True if the server name means this machine: ".", "localhost" or the machine name.
        /// </summary>
        internal static bool IsLocal(string server)
        {
            return string.IsNullOrEmpty(server) || server == "."
                   || string.Equals(server, "localhost", System.StringComparison.OrdinalIgnoreCase)
                   || string.Equals(server, System.Environment.MachineName, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
