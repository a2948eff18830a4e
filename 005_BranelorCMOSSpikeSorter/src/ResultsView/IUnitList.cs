using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    /// <summary>
    /// A list of the units of an <see cref="AnalysisUnitCollection"/> on the results tab: it shows
    /// the collection's view, follows its selection and reports the user's actions on units.
    /// </summary>
    internal interface IUnitList
    {
        /// <summary>
        /// The control that shows the list.
        /// </summary>
        Control Control { get; }

        /// <summary>
        /// The user asked for an action (reject, tag) on the listed units.
        /// </summary>
        event EventHandler<UnitActionEventArgs> EvtUnitAction;

        /// <summary>
        /// The units selected in the list.
        /// </summary>
        List<AnalysisUnit> GetSelectedUnits();

        /// <summary>
        /// Shows the units of the collection's view and follows the collection's changes.
        /// </summary>
        /// <param name="units">The collection.</param>
        void FillUnitList(AnalysisUnitCollection units);
    }
}
