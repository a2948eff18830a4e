/*
 * Event data naming one action, adding a tag or toggling reject status, together with the units it
 * applies to.
 */
using System;
using System.Collections.Generic;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    public class UnitActionEventArgs : EventArgs
    {
        #region Fields

        #region Public

        public enum enUnitAction
        {
            AddTag,
            ToggleRejectStatus,
        }

        public List<AnalysisUnit> Units { get; set; }

        public enUnitAction Action { get; set; }

        #endregion

        #endregion

        #region Construction

        public UnitActionEventArgs(AnalysisUnit unit, enUnitAction action)
        {
            this.Units = new List<AnalysisUnit>() { unit };
            this.Action = action;
        }

        /// <summary>
        /// Stores the given list itself, so later changes to that list show through Units. The
        /// single-unit constructor instead wraps its unit in a new one-element list.
        /// </summary>
        public UnitActionEventArgs(List<AnalysisUnit> units, enUnitAction action)
        {
            this.Units = units;
            this.Action = action;
        }

        #endregion
    }
}
