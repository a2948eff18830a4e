/*
 * Undoable sorter change: Execute raises EvtExecuteSorter with SorterAfter and UnExecute with
 * SorterBefore, so listeners switch between the two; without a subscriber nothing happens.
 */
using System;
using Branelor.CMOS.SpikeSorter.ResultsView;

namespace Branelor.CMOS.SpikeSorter.Commands
{
    internal class SortCommand : ICommand
    {
        /// <summary>
        /// Carries the one sorter a listener should switch to.
        /// </summary>
        public class SorterEventArgs : EventArgs
        {
            public SorterEventArgs(UnitSorter sorter)
            {
                Sorter = sorter;
            }

            public UnitSorter Sorter { get; set; }
        }

        public UnitSorter SorterAfter { get; set; }

        public UnitSorter SorterBefore { get; set; }

        public event EventHandler<SorterEventArgs> EvtExecuteSorter;

        public void Execute()
        {
            EvtExecuteSorter?.Invoke(this, new SorterEventArgs(SorterAfter));
        }

        public void UnExecute()
        {
            EvtExecuteSorter?.Invoke(this, new SorterEventArgs(SorterBefore));
        }
    }
}
