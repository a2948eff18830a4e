using System.Collections.Generic;
using System.Globalization;

namespace IxvoVex
{
    /// <summary>
    /// Class implementing IMapParameter describing a dimensionless mapping parameter.
    /// </summary>
    /// <seealso cref="IxvoVex.IMapParameter" />
    public class CountParameter : IMapParameter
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
        /// Counts cannot be negative in the dialog, so its lower bound is fixed at zero.
        /// </summary>
        private readonly decimal dialogMinimum = 0;

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="CountParameter" /> class.
        /// </summary>
        public CountParameter()
        {
            // The unit is empty, so the defaults below carry no suffix and ToString adds none.
            Unit = "";
            Parameter = enMapParameter.Count;
            DefaultMax = "10";
            DefaultMin = "0";
            // Contour lines fall every 2 counts by default; over the default range 0 to 10 that
            // gives 5 steps.
            DefaultContourInterval = "2";
            DefaultTimeStamp = enShowTimeStamp.hhmmss_µs;
            DialogIncrement = 1;
            DialogContourIntervals = MapCreatorDlgIni.ContourIntervalCount;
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
            // Only plain integers parse. long.Parse uses the current culture and throws on null,
            // empty or non-numeric text and on values outside the long range. Text with a unit
            // suffix is not accepted.
            return long.Parse(value);
        }

        /// <summary>
        /// Converts a measure expressed in the unit of the particular mapping parameter into a measure string
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <returns>the corresponding string.</returns>
        public string ToString(long value)
        {
            // This overload formats with the current culture, while ToString(double, string)
            // always uses the invariant culture.
            return value.ToString();
        }

        /// <summary>
        /// Converts a measure expressed in the unit of the particular mapping parameter into a measure string
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <returns>the corresponding string.</returns>
        public string ToString(double value)
        {
            // Unit is empty and the two-argument overload ignores it, so the result is the bare
            // rounded number.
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
            // The unit argument is ignored. Values round away from zero (2.5 becomes 3) and are
            // cast to int, not long, so results beyond the int range are not reliable.
            return ((int)System.Math.Round(value, System.MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts a measure expressed in the unit of the particular mapping parameter into a measure expressed in the
        /// unit of the dialog
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <returns>the measure expressed in the unit of the dialog.</returns>
        public long ConvertToDialogUnit(long value)
        {
            // Counts have no scaling, so the dialog value and the stored value are the same
            // number; this must stay the inverse of ConvertFromDialogUnit.
            return value;
        }

        /// <summary>
        /// Converts a measure expressed in the unit of the dialog into a measure expressed in the unit of the particular
        /// mapping parameter
        /// </summary>
        /// <param name="value">The measure.</param>
        /// <returns>the measure expressed in the unit of the dialog.</returns>
        public long ConvertFromDialogUnit(long value)
        {
            // This is the identity, and it keeps the round trip exact for every count.
            return value;
        }
        #endregion
    }
}
