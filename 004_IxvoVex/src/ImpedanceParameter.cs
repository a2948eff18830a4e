using System.Collections.Generic;
using CTools = Branelor.Tools.Convert;

namespace IxvoVex
{
    /// <summary>
    /// Class implementing IMapParameter describing a mapping parameter in kilohms.
    /// </summary>
    /// <seealso cref="IxvoVex.IMapParameter" />
    public class ImpedanceParameter : IMapParameter
    {
        #region Properties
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
        /// Zero is the dialog's lower bound, although DefaultMin starts the range at 10 kΩ.
        /// </summary>
        private readonly decimal dialogMinimum = 0;

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ImpedanceParameter" /> class.
        /// </summary>
        public ImpedanceParameter()
        {
            Unit = "kΩ";
            Parameter = enMapParameter.Impedance;
            // The default text includes the "kΩ" symbol; Parse turns it into "Ohm" before
            // conversion, so these strings still parse.
            DefaultMax = "800 kΩ";
            DefaultMin = "10 kΩ";
            DefaultContourInterval = "100 kΩ";
            // Impedance maps default to no time stamp.
            DefaultTimeStamp = enShowTimeStamp.Off;
            // The dialog steps in 50s; with the default range 10 to 800, the start value 10 is not
            // itself a multiple of the step.
            DialogIncrement = 50;
            DialogContourIntervals = MapCreatorDlgIni.ContourIntervalImpedance;
        }
        #endregion
        #region Methode

        /// <summary>
        /// Converts a measure among alternative units into another unit.
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <returns>the converted measure.</returns>
        public long Parse(string value)
        {
            // CTools.Resistance works with the "Ohm" spelling, so the Ω symbol is swapped out
            // first. A null value throws at Replace.
            return CTools.Resistance(value.Replace("Ω", "Ohm"));
        }

        /// <summary>
        /// Converts a measure expressed in the unit of the particular mapping parameter into a measure string
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <returns>the corresponding string.</returns>
        public string ToString(long value)
        {
            // This reverses the swap in Parse, so displayed text uses Ω and can be fed back into
            // Parse.
            return CTools.Resistance(value).Replace("Ohm", "Ω");
        }

        /// <summary>
        /// Converts a measure expressed in the unit of the particular mapping parameter into a measure string
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <returns>the corresponding string.</returns>
        public string ToString(double value)
        {
            // Unit is passed on, but the two-argument overload ignores it.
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
            // The output unit is always "kOhm" (shown as kΩ) whatever unit is passed. Midpoints
            // round away from zero before the long cast.
            return CTools.Resistance((long)System.Math.Round(value, System.MidpointRounding.AwayFromZero), "kOhm").Replace("Ohm", "Ω");
        }

        /// <summary>
        /// Converts a measure expressed in the unit of the particular mapping parameter into a measure expressed in the
        /// unit of the dialog
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <returns>the measure expressed in the unit of the dialog.</returns>
        public long ConvertToDialogUnit(long value)
        {
            // The stored value is 1000 times the dialog value. The cast truncates, so 1500 gives 1
            // and 800000 gives 800.
            return (long)(value * 0.001);
        }

        /// <summary>
        /// Converts a measure expressed in the unit of the dialog into a measure expressed in the unit of the particular
        /// mapping parameter
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <returns>the measure expressed in the unit of the dialog.</returns>
        public long ConvertFromDialogUnit(long value)
        {
            // 800 from the dialog becomes 800000. The multiply is unchecked and wraps on overflow.
            return value * 1000;
        }
        #endregion
    }
}
