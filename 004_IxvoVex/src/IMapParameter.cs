using System.Collections.Generic;

namespace IxvoVex
{
    /// <summary>
    /// Units, text forms and dialog defaults of one map parameter (see MapParameter.Create).
    /// Values are stored as long in the parameter's base unit (nV, µs, counts or Ω).
    /// </summary>
    public interface IMapParameter
    {
        /// <summary>
        /// The unit shown in the map creator dialog.
        /// </summary>
        string Unit { get; }

        /// <summary>
        /// The parameter this object describes.
        /// </summary>
        enMapParameter Parameter { get; }

        /// <summary>
        /// The default upper bound of the value range, as text with unit.
        /// </summary>
        string DefaultMax { get; }

        /// <summary>
        /// The default lower bound of the value range, as text with unit.
        /// </summary>
        string DefaultMin { get; }

        /// <summary>
        /// The default contour interval, as text with unit.
        /// </summary>
        string DefaultContourInterval { get; }

        /// <summary>
        /// The default time stamp form.
        /// </summary>
        enShowTimeStamp DefaultTimeStamp { get; }

        /// <summary>
        /// The step of the minimum and maximum boxes in the dialog.
        /// </summary>
        decimal DialogIncrement { get; }

        /// <summary>
        /// The lowest value the dialog's minimum box accepts.
        /// </summary>
        decimal DialogMinimum { get; }

        /// <summary>
        /// The contour intervals the dialog offers.
        /// </summary>
        List<string> DialogContourIntervals { get; }

        /// <summary>
        /// Parses a text with unit into the base unit.
        /// </summary>
        long Parse(string value);

        /// <summary>
        /// Formats a value in the base unit as text with unit.
        /// </summary>
        string ToString(long value);

        /// <summary>
        /// Formats a value in the base unit as text with unit.
        /// </summary>
        string ToString(double value);

        /// <summary>
        /// Formats a value in the base unit as text in the given unit.
        /// </summary>
        string ToString(double value, string unit);

        /// <summary>
        /// Converts a value in the base unit into the dialog unit.
        /// </summary>
        long ConvertToDialogUnit(long value);

        /// <summary>
        /// Converts a value in the dialog unit into the base unit.
        /// </summary>
        long ConvertFromDialogUnit(long value);
    }
}
