namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// State of a connection between two processes.
    /// </summary>
    public enum enState
    {
        /// <summary>No connection (not yet started, closed, or lost).</summary>
        Disconnected,
        /// <summary>Waiting for the other side to connect.</summary>
        Waiting,
        /// <summary>Connected: calls can be sent both ways.</summary>
        Connected
    }
}
