namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// Outcome of starting a server or connecting a client.
    /// </summary>
    public enum enConnectionResult
    {
        /// <summary>Connected to a peer of the same application.</summary>
        Success,
        /// <summary>The connection could not be set up (e.g. the port is in use, or no server was found).</summary>
        Failed,
        /// <summary>No peer connected within the configured time.</summary>
        Timeout,
        /// <summary>Close was called before a peer connected.</summary>
        Cancelled,
        /// <summary>The peer is not the same application, or did not introduce itself in time.</summary>
        Rejected
    }
}
