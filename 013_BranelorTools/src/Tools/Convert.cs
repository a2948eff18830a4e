using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Branelor.Tools
{
    /// <summary>
    /// Converts physical quantities between text with a unit ("500 µs", "1 mV", "800 kOhm") and
    /// whole numbers of a base unit (times in µs, voltages in 10^exp V, resistances in Ohm).
    /// Text is written with the invariant culture ("1.5 ms"); parsing also accepts a decimal
    /// comma ("1,5 ms"). A number without a unit is taken in the base unit.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// The number, then an optional unit after optional white space.
        /// </summary>
        private static readonly Regex quantityPattern =
            new Regex(@"^\s*([-+]?(?:\d+(?:[.,]\d*)?|[.,]\d+)(?:[eE][-+]?\d+)?)\s*(.*?)\s*$", RegexOptions.Compiled);

        /// <summary>
        /// Time units in µs. min and h are used for text only when the value is a whole number of
        /// them, so that "90 s" stays "90 s" and "60 s" becomes "1 min".
        /// </summary>
        private static readonly UnitSet timeUnits = new UnitSet(
            new Unit("ns", 0.001m), new Unit("µs", 1m, "us", "\u03BCs"), new Unit("ms", 1000m), new Unit("s", 1000000m),
            new Unit("min", 60000000m, true), new Unit("h", 3600000000m, true));

        /// <summary>
        /// Resistance units in Ohm. "Ω" is read as "Ohm"; text is written with "Ohm".
        /// </summary>
        private static readonly UnitSet resistanceUnits = new UnitSet(
            new Unit("mOhm", 0.001m, "mΩ"), new Unit("Ohm", 1m, "Ω"), new Unit("kOhm", 1000m, "kΩ"),
            new Unit("MOhm", 1000000m, "MΩ"), new Unit("GOhm", 1000000000m, "GΩ"));

        /// <summary>
        /// Voltage units per base exponent (10^exp V), made on first use.
        /// </summary>
        private static readonly Dictionary<int, UnitSet> voltageUnits = new Dictionary<int, UnitSet>();

        #region Time

        /// <summary>
        /// Parses a time such as "500 µs", "1.5 ms", "20 s", "1 min" or "2 h" into µs ("us" may
        /// stand for µs). Rounds half away from zero to whole µs.
        /// </summary>
        /// <exception cref="FormatException">The text is no number with a time unit.</exception>
        public static long Time(string text)
        {
            return timeUnits.Parse(text);
        }

        /// <summary>
        /// Writes a time in µs with the largest fitting unit: 100 → "100 µs", 1500 → "1.5 ms",
        /// 20000000 → "20 s", 60000000 → "1 min".
        /// </summary>
        public static string Time(long microseconds)
        {
            return timeUnits.Format(microseconds);
        }

        /// <summary>
        /// Writes a time in µs in the given unit (ns, µs, ms, s, min or h): (1500, "ms") →
        /// "1.5 ms".
        /// </summary>
        /// <exception cref="ArgumentException">The unit is no time unit.</exception>
        public static string Time(long microseconds, string unit)
        {
            return timeUnits.Format(microseconds, unit);
        }

        #endregion

        #region Voltage

        /// <summary>
        /// Parses a voltage such as "1 mV" or "-100 µV" into whole units of 10^exp V:
        /// ("1 mV", -9) → 1000000 (nV).
        /// </summary>
        /// <exception cref="FormatException">The text is no number with a voltage unit.</exception>
        public static long Voltage(string text, int exp)
        {
            return GetVoltageUnits(exp).Parse(text);
        }

        /// <summary>
        /// Writes a voltage given in units of 10^exp V with the largest fitting unit:
        /// (1000000, -9) → "1 mV".
        /// </summary>
        public static string Voltage(long value, int exp)
        {
            return GetVoltageUnits(exp).Format(value);
        }

        /// <summary>
        /// Writes a voltage given in units of 10^exp V in the given unit (pV, nV, µV, mV, V or
        /// kV): (1500, "µV", -9) → "1.5 µV".
        /// </summary>
        /// <exception cref="ArgumentException">The unit is no voltage unit.</exception>
        public static string Voltage(long value, string unit, int exp)
        {
            return GetVoltageUnits(exp).Format(value, unit);
        }

        private static UnitSet GetVoltageUnits(int exp)
        {
            lock (voltageUnits)
            {
                if (!voltageUnits.TryGetValue(exp, out UnitSet units))
                {
                    units = new UnitSet(
                        new Unit("pV", Pow10(-12 - exp)), new Unit("nV", Pow10(-9 - exp)),
                        new Unit("µV", Pow10(-6 - exp), "uV", "\u03BCV"), new Unit("mV", Pow10(-3 - exp)),
                        new Unit("V", Pow10(-exp)), new Unit("kV", Pow10(3 - exp)));
                    voltageUnits.Add(exp, units);
                }
                return units;
            }
        }

        #endregion

        #region Resistance

        /// <summary>
        /// Parses a resistance such as "800 kOhm" (or "800 kΩ") into Ohm.
        /// </summary>
        /// <exception cref="FormatException">The text is no number with a resistance unit.</exception>
        public static long Resistance(string text)
        {
            return resistanceUnits.Parse(text);
        }

        /// <summary>
        /// Writes a resistance in Ohm with the largest fitting unit: 800000 → "800 kOhm".
        /// </summary>
        public static string Resistance(long ohm)
        {
            return resistanceUnits.Format(ohm);
        }

        /// <summary>
        /// Writes a resistance in Ohm in the given unit (mOhm, Ohm, kOhm, MOhm or GOhm):
        /// (1500, "kOhm") → "1.5 kOhm".
        /// </summary>
        /// <exception cref="ArgumentException">The unit is no resistance unit.</exception>
        public static string Resistance(long ohm, string unit)
        {
            return resistanceUnits.Format(ohm, unit);
        }

        #endregion

        private static decimal Pow10(int exponent)
        {
            decimal result = 1m;
            for (int i = 0; i < Math.Abs(exponent); i++)
                result *= 10m;
            return exponent < 0 ? 1m / result : result;
        }

        /// <summary>
        /// A unit: its symbol, other spellings read as it, and its size in base units.
        /// </summary>
        private class Unit
        {
            public Unit(string symbol, decimal factor, params string[] aliases)
                : this(symbol, factor, false, aliases)
            {
            }

            public Unit(string symbol, decimal factor, bool wholeOnly, params string[] aliases)
            {
                Symbol = symbol;
                Factor = factor;
                WholeOnly = wholeOnly;
                Aliases = aliases;
            }

            public string Symbol { get; }
            public decimal Factor { get; }

            /// <summary>
            /// Chosen for automatic text only for whole multiples (min, h).
            /// </summary>
            public bool WholeOnly { get; }
            public string[] Aliases { get; }
        }

        /// <summary>
        /// The units of one quantity, in ascending size.
        /// </summary>
        private class UnitSet
        {
            private readonly Unit[] units;
            private readonly Dictionary<string, Unit> bySpelling = new Dictionary<string, Unit>();

            public UnitSet(params Unit[] units)
            {
                this.units = units;
                foreach (Unit unit in units)
                {
                    bySpelling[unit.Symbol] = unit;
                    foreach (string alias in unit.Aliases)
                        bySpelling[alias] = unit;
                }
            }

            public long Parse(string text)
            {
                if (text == null)
                    throw new ArgumentNullException(nameof(text));
                Match match = quantityPattern.Match(text);
                if (!match.Success)
                    throw new FormatException("'" + text + "' is not a number followed by a unit.");

                decimal number = decimal.Parse(match.Groups[1].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
                string symbol = match.Groups[2].Value;
                decimal factor = 1m;
                if (symbol.Length > 0)
                {
                    if (!bySpelling.TryGetValue(symbol, out Unit unit))
                        throw new FormatException("'" + text + "' has the unknown unit '" + symbol + "'.");
                    factor = unit.Factor;
                }
                return (long)Math.Round(number * factor, MidpointRounding.AwayFromZero);
            }

            public string Format(long value)
            {
                decimal size = Math.Max(Math.Abs((decimal)value), 1m);
                Unit chosen = units[0];
                foreach (Unit unit in units)
                {
                    if (unit.Factor > size)
                        break;
                    if (!unit.WholeOnly || value % unit.Factor == 0)
                        chosen = unit;
                }
                return Write(value, chosen.Factor, chosen.Symbol);
            }

            public string Format(long value, string symbol)
            {
                if (symbol == null || !bySpelling.TryGetValue(symbol, out Unit unit))
                    throw new ArgumentException("Unknown unit '" + symbol + "'.", nameof(symbol));
                return Write(value, unit.Factor, symbol);
            }

            private static string Write(long value, decimal factor, string symbol)
            {
                decimal number = Math.Round(value / factor, 12, MidpointRounding.AwayFromZero);
                return number.ToString("0.############", CultureInfo.InvariantCulture) + " " + symbol;
            }
        }
    }
}
