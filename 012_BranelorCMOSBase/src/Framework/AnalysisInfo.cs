using System.Collections.Generic;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// The time intervals of an analysis, by interval ID: either the intervals to analyse or the
    /// part of them an analysis tool has done.
    /// </summary>
    public class AnalysisInfo
    {
        /// <summary>
        /// One time interval of the recording.
        /// </summary>
        public class Interval
        {
            /// <summary>
            /// The interval ID.
            /// </summary>
            public int ID { get; set; }

            /// <summary>
            /// Start in µs.
            /// </summary>
            public long From { get; set; }

            /// <summary>
            /// End in µs.
            /// </summary>
            public long To { get; set; }

            /// <summary>
            /// A name for the interval, e.g. "Process File".
            /// </summary>
            public string Label { get; set; } = string.Empty;
        }

        /// <summary>
        /// The intervals by ID.
        /// </summary>
        public Dictionary<int, Interval> Intervals { get; } = new Dictionary<int, Interval>();
    }
}
