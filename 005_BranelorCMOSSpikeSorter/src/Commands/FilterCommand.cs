/*
 * Undoable filter change: Execute raises EvtExecuteFilter with FilterAfter and UnExecute with
 * FilterBefore, so a listener applies whichever filter arrives; with no subscriber both calls do
 * nothing.
 */
using System;
using Branelor.CMOS.SpikeSorter.ResultsView;

namespace Branelor.CMOS.SpikeSorter.Commands
{
    internal class FilterCommand : ICommand
    {
        /// <summary>
        /// Carries the single filter a listener should apply.
        /// </summary>
        public class FilterEventArgs : EventArgs
        {
            public FilterEventArgs(UnitFilter filter)
            {
                Filter = filter;
            }

            public UnitFilter Filter { get; set; }
        }

        public UnitFilter FilterBefore { get; set; }
        public UnitFilter FilterAfter { get; set; }

        public event EventHandler<FilterEventArgs> EvtExecuteFilter;

        public void Execute()
        {
            EvtExecuteFilter?.Invoke(this, new FilterEventArgs(FilterAfter));
        }

        public void UnExecute()
        {
            EvtExecuteFilter?.Invoke(this, new FilterEventArgs(FilterBefore));
        }
    }
}
