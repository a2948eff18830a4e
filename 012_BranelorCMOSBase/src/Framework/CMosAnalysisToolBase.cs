using System.Collections.Generic;
using Branelor.Hdf5.FileIO;
using Branelor.Tools;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// Base of the analysis tools. Besides the tool framework it keeps track of the part of the
    /// analysis interval already done, and it saves and loads results and templates in HDF5.
    /// </summary>
    public abstract class CMosAnalysisToolBase : CMosToolBase
    {
        /// <summary>
        /// The part of each interval analysed so far: From is the interval start, To the end of
        /// the data processed up to now.
        /// </summary>
        protected AnalysisInfo analysisDone = new AnalysisInfo();

        /// <summary>
        /// The ID of the interval being analysed.
        /// </summary>
        protected int currentIntervalID;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">Identifies the tool.</param>
        protected CMosAnalysisToolBase(Identifier id) : base(id)
        {
        }

        /// <summary>
        /// Removes all results.
        /// </summary>
        public abstract void Clear();

        /// <summary>
        /// Writes settings and results.
        /// </summary>
        public abstract void SaveH5(Writer writer);

        /// <summary>
        /// Writes the settings only.
        /// </summary>
        public abstract void SaveTemplateH5(Writer writer);

        /// <summary>
        /// Reads settings and results from the tool's group.
        /// </summary>
        public abstract ResultTuple LoadH5(Hdf5Group group);

        /// <summary>
        /// Reads the settings from the tool's group.
        /// </summary>
        public abstract void LoadTemplateH5(Hdf5Group group);

        /// <summary>
        /// Forgets all intervals.
        /// </summary>
        public void ClearIntervals()
        {
            analysisDone.Intervals.Clear();
            currentIntervalID = 0;
        }

        /// <summary>
        /// Makes the interval the one being analysed; nothing of it is done yet.
        /// </summary>
        public void SetInterval(AnalysisInfo.Interval interval)
        {
            analysisDone.Intervals[interval.ID] = new AnalysisInfo.Interval
            {
                ID = interval.ID,
                From = interval.From,
                To = interval.From,
                Label = interval.Label
            };
            currentIntervalID = interval.ID;
        }

        /// <summary>
        /// Tells whether every interval to do has been analysed from its start to its end.
        /// </summary>
        public bool IsAnalysisComplete(Dictionary<int, AnalysisInfo.Interval> intervalsToDo)
        {
            if (intervalsToDo == null || intervalsToDo.Count == 0)
            {
                return false;
            }
            foreach (var todo in intervalsToDo.Values)
            {
                AnalysisInfo.Interval done;
                if (!analysisDone.Intervals.TryGetValue(todo.ID, out done) || done.From > todo.From || done.To < todo.To)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Records that the current interval has been analysed up to <paramref name="timeStamp"/> (µs).
        /// </summary>
        protected void SetIntervalTimeStamp(long timeStamp)
        {
            AnalysisInfo.Interval done;
            if (analysisDone.Intervals.TryGetValue(currentIntervalID, out done) && timeStamp > done.To)
            {
                done.To = timeStamp;
            }
        }

        /// <summary>
        /// Gives an output buffer the range analysed so far: from the start of the current interval
        /// (or the buffer's own start without one) to <paramref name="timeStamp"/>.
        /// </summary>
        protected void UpdateAnalysisTimestamps(DataBufferBase buffer, long timeStamp)
        {
            AnalysisInfo.Interval done;
            if (analysisDone.Intervals.TryGetValue(currentIntervalID, out done))
            {
                buffer.From = done.From;
            }
            buffer.To = timeStamp;
        }

        /// <summary>
        /// Clears an output buffer; the current interval counts as not analysed any more and the
        /// buffer's range shrinks to its start.
        /// </summary>
        protected void ClearBuffer(DataBufferBase buffer)
        {
            buffer.Clear();
            AnalysisInfo.Interval done;
            if (analysisDone.Intervals.TryGetValue(currentIntervalID, out done))
            {
                done.To = done.From;
                buffer.From = done.From;
                buffer.To = done.From;
            }
        }
    }
}
