using System;

namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// The new state of a connection.
    /// </summary>
    public class StateEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public StateEventArgs(enState state)
        {
            State = state;
        }

        /// <summary>
        /// The state the connection has entered.
        /// </summary>
        public enState State { get; }
    }
}
