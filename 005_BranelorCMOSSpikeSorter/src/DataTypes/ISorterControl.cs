using System;
using System.Collections.Generic;
using System.Threading;
using Branelor.CMOS.Base;
using Branelor.CMOS.SpikeSorter.Caching;

namespace Branelor.CMOS.SpikeSorter.DataTypes
{
    /// <summary>
    /// Runs the spike sorting over a list of ROIs.
    /// </summary>
    public interface ISorterControl
    {
        /// <summary>
        /// Log messages of the sorting.
        /// </summary>
        event EventHandler<LogEventArgs> EvtLogEntry;

        /// <summary>
        /// Sorts the ROIs and returns the units found (blocks until done or cancelled).
        /// </summary>
        /// <param name="rois">The ROIs to sort.</param>
        /// <param name="cache">The cache the units' signals are kept in.</param>
        /// <param name="cancellationToken">Cancels the run.</param>
        /// <param name="progressHandler">Receives the percentage of the ROIs done.</param>
        List<NeuronUnit> RunSorting(List<SpatialRoi> rois, DataCache cache, CancellationToken cancellationToken, IProgress<int> progressHandler);
    }
}
