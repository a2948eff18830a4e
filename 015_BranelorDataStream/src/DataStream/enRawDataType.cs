namespace Branelor.DataStream
{
    /// <summary>
    /// Element types of raw data and of the fields of compound records. Several spellings are used
    /// by callers; each spelling of one type shares its value.
    /// </summary>
    public enum enRawDataType
    {
        /// <summary>A string, stored as an 8-byte pointer to a zero-terminated ANSI string.</summary>
        String = 0,
        /// <summary>Alias of <see cref="String"/>.</summary>
        STRING = String,
        /// <summary>A 64-bit floating point value.</summary>
        Double = 1,
        /// <summary>Alias of <see cref="Double"/>.</summary>
        DOUBLE = Double,
        /// <summary>A 32-bit signed integer.</summary>
        Int32 = 2,
        /// <summary>Alias of <see cref="Int32"/>.</summary>
        INT32 = Int32,
        /// <summary>Alias of <see cref="Int32"/>.</summary>
        int32 = Int32,
        /// <summary>A 64-bit signed integer.</summary>
        Int64 = 3,
        /// <summary>A 32-bit unsigned integer.</summary>
        UInt32 = 4,
        /// <summary>Alias of <see cref="UInt32"/>.</summary>
        UINT32 = UInt32,
        /// <summary>A 64-bit unsigned integer.</summary>
        UInt64 = 5,
        /// <summary>Alias of <see cref="UInt64"/>.</summary>
        UINT64 = UInt64,
        /// <summary>A time stamp in µs, stored as a 64-bit signed integer.</summary>
        TimeStamp = 6,
    }

    /// <summary>
    /// Helpers for <see cref="enRawDataType"/>.
    /// </summary>
    public static class RawDataTypeExtensions
    {
        /// <summary>
        /// Gets the number of bytes one value of the type takes in a record (a string is an 8-byte pointer).
        /// </summary>
        /// <param name="type">The data type.</param>
        /// <returns>The size in bytes.</returns>
        public static int GetSize(this enRawDataType type)
        {
            switch (type)
            {
                case enRawDataType.Int32:
                case enRawDataType.UInt32:
                    return 4;
                default:
                    return 8;
            }
        }
    }
}
