namespace IxvoVex
{
    /// <summary>
    /// Class containing electrode property types and their value.
    /// </summary>
    internal class ElectrodeData
    {
        /// <summary>
        /// gets or sets the data type.
        /// </summary>
        /// <value>
        /// The data type.
        /// </value>
        public enElectrodeDataType DataType { get; set; }
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public long Value { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElectrodeData"/> class.
        /// </summary>
        public ElectrodeData()
        {
            // The default object is marked NoData, so a Value of 0 on its own does not mean a
            // measured zero; check DataType first.
            DataType = enElectrodeDataType.NoData;
            Value = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ElectrodeData"/> class.
        /// </summary>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="value">The value.</param>
        public ElectrodeData(enElectrodeDataType dataType, long value = 0)
        {
            // Value defaults to 0 when only a type is given, so a type that needs a value must be
            // passed one explicitly.
            DataType = dataType;
            Value = value;
        }
    }
}
