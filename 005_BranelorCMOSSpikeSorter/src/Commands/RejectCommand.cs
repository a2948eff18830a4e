/*
 * Undoable reject toggle: Execute raises EvtExecuteReject with IDs and Reject, and UnExecute sends
 * the same IDs with the flag negated, so undo sets the opposite flag rather than restoring each
 * ID's earlier value.
 */
using System;
using System.Collections.Generic;

namespace Branelor.CMOS.SpikeSorter.Commands
{
    internal class RejectCommand : ICommand
    {
        public class RejectEventArgs : EventArgs
        {
            public RejectEventArgs(List<int> ids, bool reject)
            {
                Reject = reject;
                IDs = ids;
            }

            public bool Reject { get; set; }
            public List<int> IDs { get; set; }
        }

        public bool Reject { get; set; }

        /// <summary>
        /// The list reference itself goes into the event args.
        /// </summary>
        public List<int> IDs { get; set; }

        public event EventHandler<RejectEventArgs> EvtExecuteReject;

        public void Execute()
        {
            EvtExecuteReject?.Invoke(this, new RejectEventArgs(IDs, Reject));
        }

        public void UnExecute()
        {
            EvtExecuteReject?.Invoke(this, new RejectEventArgs(IDs, !Reject));
        }
    }
}
