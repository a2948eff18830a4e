using System;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// Base of every data buffer a tool publishes: the owning tool, the time range the content covers
    /// and a state event that tells subscribers what has happened to the content.
    /// </summary>
    public abstract class DataBufferBase
    {
        /// <summary>
        /// What has happened to a buffer.
        /// </summary>
        public enum enState
        {
            /// <summary>Nothing has happened since the buffer was made.</summary>
            Idle,
            /// <summary>The content was removed (Clear).</summary>
            Cleared,
            /// <summary>Content was added or changed (a loaded segment, added spikes, time stamps or STAs).</summary>
            Appended,
            /// <summary>The content was set as a whole, or its writer has finished with it.</summary>
            Complete
        }

        /// <summary>
        /// Arguments of <see cref="EvtState"/>.
        /// </summary>
        public class StateEventArgs : EventArgs
        {
            /// <summary>
            /// The identifier of the tool owning the buffer.
            /// </summary>
            public Identifier OwnerID { get; private set; }

            /// <summary>
            /// The new state.
            /// </summary>
            public enState State { get; private set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            public StateEventArgs(Identifier ownerID, enState state)
            {
                OwnerID = ownerID;
                State = state;
            }
        }

        /// <summary>
        /// Raised whenever the buffer changes its state.
        /// </summary>
        public event Action<StateEventArgs> EvtState;

        /// <summary>
        /// The identifier of the tool that owns (writes) this buffer.
        /// </summary>
        public Identifier OwnerID { get; protected set; }

        /// <summary>
        /// The name of the buffer.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// The current state (the last one notified).
        /// </summary>
        public enState State { get; private set; }

        /// <summary>
        /// Start of the time range the content covers (µs).
        /// </summary>
        public long From { get; set; }

        /// <summary>
        /// End of the time range the content covers (µs).
        /// </summary>
        public long To { get; set; }

        /// <summary>
        /// Constructor for a buffer without owner.
        /// </summary>
        protected DataBufferBase() : this(new Identifier(), string.Empty)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="owner">The identifier of the owning tool.</param>
        /// <param name="name">The name of the buffer.</param>
        protected DataBufferBase(Identifier owner, string name)
        {
            OwnerID = owner ?? new Identifier();
            Name = name ?? string.Empty;
            State = enState.Idle;
        }

        /// <summary>
        /// Removes the content and notifies <see cref="enState.Cleared"/>. The time range is kept.
        /// </summary>
        public void Clear()
        {
            ClearContent();
            SetState(enState.Cleared);
        }

        /// <summary>
        /// Removes the stored content; called by <see cref="Clear"/>. Derived buffers override it.
        /// </summary>
        protected virtual void ClearContent()
        {
        }

        /// <summary>
        /// Stores the new state and raises <see cref="EvtState"/>.
        /// </summary>
        protected void SetState(enState state)
        {
            State = state;
            EvtState?.Invoke(new StateEventArgs(OwnerID, state));
        }
    }
}
