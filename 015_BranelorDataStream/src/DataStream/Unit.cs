namespace Branelor.DataStream
{
    /// <summary>
    /// Physical units. Alias spellings share the value of their unit; <see cref="Microvolt"/> has a value of
    /// its own because its name is stored in files and parsed back.
    /// </summary>
    public enum enUnit
    {
        /// <summary>No unit.</summary>
        none = 0,
        /// <summary>Volt.</summary>
        Volt = 1,
        /// <summary>Alias of <see cref="Volt"/>.</summary>
        V = Volt,
        /// <summary>Microvolt (a volt with a fixed prefix).</summary>
        Microvolt = 2,
        /// <summary>Second.</summary>
        second = 3,
        /// <summary>Alias of <see cref="second"/>.</summary>
        Second = second,
        /// <summary>Alias of <see cref="second"/>.</summary>
        s = second,
        /// <summary>Millisecond.</summary>
        ms = 4,
    }

    /// <summary>
    /// A unit with the power of ten of its base values, e.g. (V, -9) for values in nV.
    /// </summary>
    public class Unit
    {
        /// <summary>
        /// Gets the unit.
        /// </summary>
        public enUnit Type { get; }

        /// <summary>
        /// Gets the power of ten one value stands for.
        /// </summary>
        public int Exponent { get; }

        /// <summary>
        /// Initializes a unit.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <param name="exponent">The power of ten one value stands for.</param>
        public Unit(enUnit unit, int exponent = 0)
        {
            Type = unit;
            Exponent = exponent;
        }

        /// <summary>
        /// Gets the unit symbol, e.g. "V", "s", "ms", "µV", or "" for none.
        /// </summary>
        public string Symbol
        {
            get
            {
                switch (Type)
                {
                    case enUnit.Volt: return "V";
                    case enUnit.Microvolt: return "µV";
                    case enUnit.second: return "s";
                    case enUnit.ms: return "ms";
                    default: return string.Empty;
                }
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return Symbol;
        }
    }
}
