using System.Collections.Generic;
using CTools = Branelor.Tools.Convert;

namespace IxvoVex
{
    /// <summary>
    /// Class implementing IMapParameter describing a mapping parameter in milliseconds.
    /// </summary>
    /// <seealso cref="IxvoVex.IMapParameter" />
    public class LatencyParameter : IMapParameter
    {
        #region public Properties

        /// <summary>
        /// The mapping parameters unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public string Unit { get; }

        /// <summary>
        /// The mapping parameter.
        /// </summary>
        /// <value>
        /// The parameter.
        /// </value>
        public enMapParameter Parameter { get; }

        /// <summary>
        /// The default maximum value of the value range configured in the map creator dialog.
        /// </summary>
        /// <value>
        /// The default maximum.
        /// </value>
        public string DefaultMax { get; }
        /// <summary>
        /// The default minimum value of the value range configured in the map creator dialog.
        /// </summary>
        /// <value>
        /// The default minimum.
        /// </value>
        public string DefaultMin { get; }
        /// <summary>
        /// Default value of the contour interval.
        /// </summary>
        /// <value>
        /// The default contour interval.
        /// </value>
        public string DefaultContourInterval { get; }
        /// <summary>
        /// Default value for the time stamp option.
        /// </summary>
        /// <value>
        /// The default time stamp.
        /// </value>
        public enShowTimeStamp DefaultTimeStamp { get; }
        /// <summary>
        /// The increment value of the value range configured in the map creator dialog.
        /// </summary>
        /// <value>
        /// The dialog increment.
        /// </value>
        public decimal DialogIncrement { get; }

        /// <summary>
        /// The minimum value of the value range configured in the map creator dialog.
        /// </summary>
        /// <value>
        /// The dialog minimum.
        /// </value>
        public decimal DialogMinimum => dialogMinimum;
        /// <summary>
        /// The contour interval options to select from in the map creator dialog.
        /// </summary>
        /// <value>
        /// The contour intervals.
        /// </value>
        public List<string> DialogContourIntervals { get; }
        #endregion

        /// <summary>
        /// The dialog never offers a value below zero for latency; DialogMinimum exposes this
        /// field.
        /// </summary>
        private readonly decimal dialogMinimum = 0;

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="LatencyParameter" /> class.
        /// </summary>
        public LatencyParameter()
        {
            // The unit is passed on by ToString(double), so any formatted latency is given in
            // milliseconds.
            Unit = "ms";
            Parameter = enMapParameter.Latency;
            DefaultMin = "0 ms";
            DefaultMax = "20 ms";
            DefaultContourInterval = "1 ms";
            // Latency maps show a time stamp by default, unlike impedance maps, which default to
            // Off.
            DefaultTimeStamp = enShowTimeStamp.hhmmss_µs;
            // With DialogIncrement at 1, the dialog steps one millisecond at a time, in the same
            // unit as ConvertToDialogUnit returns.
            DialogIncrement = 1;
            DialogContourIntervals = MapCreatorDlgIni.ContourIntervalTime;
        }
        #endregion
        #region public Methode

        /// <summary>
        /// Converts a measure among alternative units into another unit.
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <returns>the converted measure.</returns>
        public long Parse(string value)
        {
            // Time-unit handling in the text is left to CTools.Time; this class adds no unit check
            // of its own.
            return CTools.Time(value);
        }

        /// <summary>
        /// Converts a measure expressed in the unit of the particular mapping parameter into a measure string
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <returns>the corresponding string.</returns>
        public string ToString(long value)
        {
            return CTools.Time(value);
        }

        /// <summary>
        /// Converts a measure expressed in the unit of the particular mapping parameter into a measure string
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <returns>the corresponding string.</returns>
        public string ToString(double value)
        {
            // The call always formats in Unit ("ms"), whatever the caller would prefer; use the
            // two-argument overload for another unit.
            return ToString(value, Unit);
        }

        /// <summary>
        /// Converts a measure expressed in the unit of the particular mapping parameter into a measure string in a
        /// certain unit
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <param name="unit">The unit.</param>
        /// <returns>the corresponding string.</returns>
        public string ToString(double value, string unit)
        {
            // Midpoints round away from zero before the cast to long, so 2.5 becomes 3 and -2.5
            // becomes -3, rather than the banker's 2 and -2.
            return CTools.Time((long)System.Math.Round(value, System.MidpointRounding.AwayFromZero), unit);
        }


        /// <summary>
        /// Converts a measure expressed in µs into a measure expressed in ms
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <returns>the measure expressed in ms.</returns>
        public long ConvertToDialogUnit(long value)
        {
            // The cast truncates toward zero, so a stored value of 1999 gives 1 in dialog units,
            // not 2. A stored 20000 gives 20.
            return (long)(value * 0.001);
        }

        /// <summary>
        /// Converts a measure expressed in ms into a measure expressed in µs
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <returns>the measure expressed in µs.</returns>
        public long ConvertFromDialogUnit(long value)
        {
            // This is the inverse of ConvertToDialogUnit only for multiples of 1000; 20 becomes
            // 20000. The multiply runs unchecked here, so very large inputs wrap instead of
            // throwing.
            return value * 1000;
        }
        #endregion
    }
}
