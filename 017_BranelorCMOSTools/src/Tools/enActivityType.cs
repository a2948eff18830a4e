namespace Branelor.CMOS.Tools
{
    /// <summary>
    /// What an activity map shows for each sensor.
    /// </summary>
    public enum enActivityType
    {
        /// <summary>The signal values as they are (e.g. an STA frame).</summary>
        Raw,
        /// <summary>The firing of sorted units.</summary>
        Firing,
        /// <summary>The average activity (e.g. spike counts) per sensor.</summary>
        Average,
        /// <summary>Spikes per second.</summary>
        SpikeRate,
        /// <summary>The absolute signal values.</summary>
        Absolute
    }
}
