namespace Branelor.DspFilterNet
{
    /// <summary>
    /// Filter family (analog prototype). The names are stored in files, so they must not change.
    /// </summary>
    public enum FamilyType
    {
        /// <summary>Maximally flat pass band.</summary>
        Butterworth,
        /// <summary>Equiripple pass band (<see cref="ParamsNet.RippleDb"/>).</summary>
        ChebyshevI,
        /// <summary>Equiripple stop band (<see cref="ParamsNet.StopDb"/>); the frequencies are the stop-band edges.</summary>
        Chebyshev2,
        /// <summary>Equiripple pass and stop band (<see cref="ParamsNet.RippleDb"/>, <see cref="ParamsNet.StopDb"/>).</summary>
        Elliptic,
        /// <summary>Maximally flat group delay.</summary>
        Bessel,
        /// <summary>Papoulis' optimum-L: steepest monotonic response.</summary>
        Legendre,
        /// <summary>Second-order notch at one frequency.</summary>
        Notch
    }

    /// <summary>
    /// Filter response type.
    /// </summary>
    public enum FilterType
    {
        /// <summary>Passes below <see cref="ParamsNet.Frequency"/>.</summary>
        LowPass,
        /// <summary>Passes above <see cref="ParamsNet.Frequency"/>.</summary>
        HighPass,
        /// <summary>Passes <see cref="ParamsNet.Frequency"/> +- <see cref="ParamsNet.BandwidthHz"/> / 2.</summary>
        BandPass,
        /// <summary>Removes <see cref="ParamsNet.Frequency"/> (with <see cref="FamilyType.Notch"/>) or the band around it.</summary>
        Notch
    }

    /// <summary>
    /// Design parameters of a filter. Frequencies in Hz.
    /// </summary>
    public class ParamsNet
    {
        /// <summary>Sampling rate in Hz.</summary>
        public double SampleRate { get; set; }

        /// <summary>Cut-off frequency (low- and high-pass) or centre frequency (band-pass, notch).</summary>
        public double Frequency { get; set; }

        /// <summary>Width of the band (band-pass; optional for a notch, where it sets Q = Frequency / BandwidthHz).</summary>
        public double BandwidthHz { get; set; }

        /// <summary>Order of the analog prototype (band filters have twice as many poles).</summary>
        public int Order { get; set; }

        /// <summary>Pass-band ripple in dB (Chebyshev I, elliptic); default 1.</summary>
        public double RippleDb { get; set; } = 1;

        /// <summary>Stop-band attenuation in dB (Chebyshev II, elliptic); default 48.</summary>
        public double StopDb { get; set; } = 48;
    }
}
