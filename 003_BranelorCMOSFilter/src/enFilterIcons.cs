namespace Branelor.CMOS.Filter
{
    /// <summary>
    /// Icon of a filter: an index into FilterView's image lists (Custom, Gauss, HP, LP, Outlier,
    /// Scaling, Sharpen, Band, Notch, Detrend).
    /// </summary>
    public enum enFilterIcons
    {
        /// <summary>Averaging filter; shown with the custom-filter icon.</summary>
        Avg = 0,

        /// <summary>Gaussian smoothing.</summary>
        Gauss = 1,

        /// <summary>High-pass filter.</summary>
        HighPass = 2,

        /// <summary>Low-pass filter.</summary>
        LowPass = 3,

        /// <summary>Sharpening (unsharp mask).</summary>
        Unsharp = 6,

        /// <summary>Band-pass filter.</summary>
        BandPass = 7,

        /// <summary>Notch filter.</summary>
        Notch = 8,

        /// <summary>Offset removal; shown with the detrend icon.</summary>
        Bipolar = 9
    }
}
