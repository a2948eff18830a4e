/*
 * Maps each enMapParameter value to an object that supplies the unit, default range, dialog limits
 * and text conversions for one kind of map. MapCreatorProperty gets such an object from Create and
 * sends the parsing, formatting and dialog scaling of its Min, Max and ContourInterval through it.
 */
using System;
using System.Collections.Generic;
using Branelor.MathTools;
using static Branelor.MathTools.Interpolate;
using Branelor.Tools;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace IxvoVex
{
    /// <summary>
    /// creates the input parameters for map creation
    /// </summary>
    public static class MapParameter
    {
        /// <summary>
        /// Returns a new object on every call, so two callers never share an instance made here.
        /// Any value other than the four handled cases throws ArgumentOutOfRangeException naming
        /// param.
        /// </summary>
        public static IMapParameter Create(enMapParameter param)
        {
            switch (param)
            {
                case enMapParameter.FieldPotential:
                    return new FieldPotentialParameter();
                case enMapParameter.Latency:
                    return new LatencyParameter();
                case enMapParameter.Count:
                    return new CountParameter();
                case enMapParameter.Impedance:
                    return new ImpedanceParameter();
                default:
                    throw new ArgumentOutOfRangeException("param", param, null);
            }
        }
    }

    /// <summary>
    /// Parse and both ToString overloads hand off to Branelor.Tools.Convert.Voltage, so the text
    /// format and numeric scale are those of that method.
    /// </summary>
    public class FieldPotentialParameter : IMapParameter
    {
        public string Unit { get; }
        public enMapParameter Parameter { get; }
        public string DefaultMax { get; }
        public string DefaultMin { get; }
        public string DefaultContourInterval { get; }
        public enShowTimeStamp DefaultTimeStamp { get; }
        public decimal DialogIncrement { get; }
        public decimal DialogMinimum { get; }
        public List<string> DialogContourIntervals { get; }

        public FieldPotentialParameter()
        {
            Unit = "µV";
            Parameter = enMapParameter.FieldPotential;
            DefaultMax = "1 mV";
            DefaultMin = "-1 mV";
            DefaultContourInterval = "100 µV";
            DefaultTimeStamp = enShowTimeStamp.µs;
            DialogMinimum = -15000;
            DialogIncrement = 10;
            // MapCreatorDlgIni returns a fresh list on each read, so editing this list leaves the
            // shared table unchanged.
            DialogContourIntervals = MapCreatorDlgIni.ContourIntervalVoltage;
        }

        public long Parse(string value)
        {
            return Branelor.Tools.Convert.Voltage(value, -9);
        }

        public string ToString(long value)
        {
            return Branelor.Tools.Convert.Voltage(value, -9);
        }

        public string ToString(double value)
        {
            return ToString(value, Unit);
        }

        public string ToString(double value, string unit)
        {
            // The value is rounded half away from zero before the cast to long, so 2.5 becomes 3
            // and -2.5 becomes -3, instead of rounding to even.
            return Branelor.Tools.Convert.Voltage((long)(Math.Round(value, MidpointRounding.AwayFromZero)), unit, -9);
        }

        public long ConvertToDialogUnit(long value)
        {
            // The cast truncates toward zero, so 1999 becomes 1 and -1999 becomes -1. Passing the
            // result through ConvertFromDialogUnit gives 1000 and -1000, so the remainder below
            // 1000 is lost.
            return (long) (value * 0.001);
        }

        public long ConvertFromDialogUnit(long value)
        {
            return value * 1000;
        }
    }
}
