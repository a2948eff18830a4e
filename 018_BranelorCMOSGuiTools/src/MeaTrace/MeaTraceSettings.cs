namespace Branelor.MeaTrace
{
    /// <summary>
    /// How a trace cell shows its data.
    /// </summary>
    public enum enDisplayMode
    {
        /// <summary>Each cell shows one continuous trace over <see cref="MeaTraceSettings.XAxisRange"/>.</summary>
        Continuous,
        /// <summary>Each cell overlays short waveforms over <see cref="MeaTraces.OverlayInterval"/>.</summary>
        Overlay
    }

    /// <summary>
    /// Axis ranges of a <see cref="MeaTraces"/>.
    /// </summary>
    public class MeaTraceSettings
    {
        /// <summary>
        /// A range of an axis.
        /// </summary>
        public class AxisRange
        {
            /// <summary>
            /// Creates the range min..max.
            /// </summary>
            public AxisRange(long min, long max)
            {
                Min = min;
                Max = max;
            }

            /// <summary>
            /// Lower end.
            /// </summary>
            public long Min { get; set; }

            /// <summary>
            /// Upper end.
            /// </summary>
            public long Max { get; set; }
        }

        /// <summary>
        /// Time range of the continuous traces, in signal time units (e.g. µs) from the start of their data.
        /// </summary>
        public AxisRange XAxisRange { get; set; } = new AxisRange(0, 1000000);

        /// <summary>
        /// Value range shown until the values are fitted, in signal units (e.g. nV).
        /// </summary>
        public AxisRange YAxisRange { get; set; } = new AxisRange(-100000, 100000);
    }
}
