namespace Branelor.InstrumentBase
{
    /// <summary>
    /// Conversions of time values (µs) to and from text; it forwards to <see cref="Branelor.Tools.Convert"/>.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// Parses a time text such as "500 µs" or "1.5 s" into µs.
        /// </summary>
        public static long Time(string text)
        {
            return Branelor.Tools.Convert.Time(text);
        }

        /// <summary>
        /// Formats a time in µs with a fitting unit.
        /// </summary>
        public static string Time(long value)
        {
            return Branelor.Tools.Convert.Time(value);
        }

        /// <summary>
        /// Formats a time in µs in the given unit ("µs", "ms", "s", ...).
        /// </summary>
        public static string Time(long value, string unit)
        {
            return Branelor.Tools.Convert.Time(value, unit);
        }
    }
}
