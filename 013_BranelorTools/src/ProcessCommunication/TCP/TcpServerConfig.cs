namespace Branelor.ProcessCommunication.TCP
{
    /// <summary>
    /// Settings of a TCP connection, shared by the server and the clients that connect to it.
    /// </summary>
    public class TcpServerConfig
    {
        /// <summary>
        /// Creates the settings.
        /// </summary>
        /// <param name="applicationName">Application name; both sides must give the same.</param>
        /// <param name="port">TCP port of the server.</param>
        public TcpServerConfig(string applicationName, int port)
        {
            ApplicationName = applicationName;
            Port = port;
        }

        /// <summary>
        /// Application name; both sides must give the same.
        /// </summary>
        public string ApplicationName { get; }

        /// <summary>
        /// TCP port of the server.
        /// </summary>
        public int Port { get; }
    }
}
