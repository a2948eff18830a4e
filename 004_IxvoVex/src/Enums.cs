namespace IxvoVex
{
    /// <summary>
    /// Colour palette of a map. Off draws no colour field; Custom uses the palette of
    /// MapCreatorProperty.CustomMapColors.
    /// </summary>
    public enum enMapColor
    {
        /// <summary>No colour field.</summary>
        Off,
        /// <summary>Blue over cyan and yellow to red.</summary>
        Jet,
        /// <summary>Cyan to magenta.</summary>
        Cool,
        /// <summary>Black over red and yellow to white.</summary>
        Hot,
        /// <summary>Another name for Gray (used by the spike sorter's overlays). It is declared
        /// before Gray so that the value prints as "Gray".</summary>
        Grayscale,
        /// <summary>Black to white.</summary>
        Gray = Grayscale,
        /// <summary>The user palette of constant and gradient steps.</summary>
        Custom
    }

    /// <summary>
    /// Colour of the contour lines, or Off for none.
    /// </summary>
    public enum enMapContour
    {
        /// <summary>No contour lines.</summary>
        Off,
        /// <summary>Black lines.</summary>
        Black,
        /// <summary>Lines coloured by level with the Jet palette.</summary>
        Jet,
        /// <summary>Lines coloured by level with the Cool palette.</summary>
        Cool,
        /// <summary>Lines coloured by level with the Hot palette.</summary>
        Hot,
        /// <summary>Lines coloured by level with the Gray palette.</summary>
        Gray
    }

    /// <summary>
    /// Vector field drawn over the map.
    /// </summary>
    public enum enMapArrow
    {
        /// <summary>No arrows.</summary>
        Off,
        /// <summary>Arrows along the gradient of the interpolated field.</summary>
        Gradient
    }

    /// <summary>
    /// Form of the time stamp printed below the map; time stamps are in µs.
    /// </summary>
    public enum enShowTimeStamp
    {
        /// <summary>Another name for Off (used by the spike sorter's overlays). It is declared
        /// before Off so that the value prints as "Off".</summary>
        Hide,
        /// <summary>No time stamp.</summary>
        Off = Hide,
        /// <summary>Microseconds, e.g. "1500 µs".</summary>
        µs,
        /// <summary>Whole milliseconds.</summary>
        ms,
        /// <summary>Whole seconds.</summary>
        s,
        /// <summary>HH:mm:ss.</summary>
        hhmmss,
        /// <summary>HH:mm:ss.fff.</summary>
        hhmmss_ms,
        /// <summary>HH:mm:ss.ffffff.</summary>
        hhmmss_µs,
        /// <summary>yyyy/MM/dd HH:mm:ss.</summary>
        DateTime
    }

    /// <summary>
    /// The quantity a map shows; MapParameter.Create gives its units and dialog defaults.
    /// </summary>
    public enum enMapParameter
    {
        /// <summary>Voltage, stored in nV and edited in µV.</summary>
        FieldPotential,
        /// <summary>Time, stored in µs.</summary>
        Latency,
        /// <summary>A plain count.</summary>
        Count,
        /// <summary>Resistance, stored in Ω and edited in kΩ.</summary>
        Impedance,
        /// <summary>A baseline voltage; the legend labels it in mV. MapParameter.Create has no
        /// parameter class for it.</summary>
        Baseline
    }

    /// <summary>
    /// Where an electrode's value comes from.
    /// </summary>
    public enum enElectrodeDataType
    {
        /// <summary>No value for the electrode.</summary>
        NoData,
        /// <summary>A measured value.</summary>
        Measured,
        /// <summary>A value interpolated from the neighbours.</summary>
        Interpolated
    }

    /// <summary>
    /// How the map size is chosen.
    /// </summary>
    public enum enSizeMode
    {
        /// <summary>The size follows MapCreatorProperty.ScaleFactor.</summary>
        UserDefined,
        /// <summary>The size follows the output area.</summary>
        Auto
    }

    /// <summary>
    /// How an automatic map bound (MinAuto, MaxAuto) is found.
    /// </summary>
    public enum enAutoScaleMode
    {
        /// <summary>The bound follows the measured minimum or maximum of each frame.</summary>
        Adaptive
    }

    /// <summary>
    /// Container format of a recorded movie.
    /// </summary>
    public enum enMovieType
    {
        /// <summary>RIFF AVI, written by IxvoVex.AVI.Recorder.</summary>
        AVI
    }

    /// <summary>
    /// Whether movie frames are compressed.
    /// </summary>
    public enum enMovieCompression
    {
        /// <summary>Frames are stored as JPEG images (Motion JPEG).</summary>
        On,
        /// <summary>Frames are stored as uncompressed bitmaps.</summary>
        Off
    }
}
