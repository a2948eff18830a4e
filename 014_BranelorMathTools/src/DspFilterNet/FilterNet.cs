using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Branelor.Dsp;
using NWaves.Filters.Base;
using NWaves.Filters.Fda;

namespace Branelor.DspFilterNet
{
    /// <summary>
    /// An IIR filter of one family and response type, designed from its analog prototype by the
    /// bilinear transform and run as a cascade of second-order sections. The prototypes of
    /// Butterworth, Chebyshev I/II, elliptic and Bessel filters and the transform come from NWaves;
    /// the Legendre prototype is computed here. The state is kept between calls of
    /// <see cref="Process"/> until <see cref="Reset"/>, so consecutive chunks of one signal are
    /// filtered as one signal; use one instance per channel.
    /// </summary>
    public class FilterNet
    {
        /// <summary>
        /// Q of the notch of <see cref="FamilyType.Notch"/> when no bandwidth is given.
        /// </summary>
        public const double DefaultNotchQ = 20;

        private readonly BiquadCascade cascade;

        /// <summary>
        /// Designs the filter. Edges at or above the Nyquist frequency (<c>SampleRate / 2</c>) are
        /// handled as their limit: a low-pass there passes everything, a band-pass becomes a
        /// high-pass at its lower edge, a high-pass blocks everything, a notch there has nothing to
        /// remove, and a band-stop becomes a low-pass at its lower edge.
        /// </summary>
        /// <param name="family">Filter family; <see cref="FamilyType.Notch"/> gives a second-order
        /// notch whatever <paramref name="type"/> says.</param>
        /// <param name="type">Response type; band edges are Frequency -+ BandwidthHz / 2.</param>
        /// <param name="parameters">Design parameters, including the sampling rate.</param>
        public FilterNet(FamilyType family, FilterType type, ParamsNet parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException(nameof(parameters));
            if (!(parameters.SampleRate > 0))
                throw new ArgumentException("The sampling rate must be positive.", nameof(parameters));
            if (!(parameters.Frequency > 0))
                throw new ArgumentException("The frequency must be positive.", nameof(parameters));

            Family = family;
            Type = family == FamilyType.Notch ? FilterType.Notch : type;
            cascade = new BiquadCascade(Design(family, Type, parameters));
        }

        /// <summary>
        /// Creates a filter of the same design as <paramref name="other"/>, with a cleared state.
        /// </summary>
        public FilterNet(FilterNet other)
        {
            Family = other.Family;
            Type = other.Type;
            cascade = new BiquadCascade(other.cascade);
        }

        /// <summary>
        /// Filter family.
        /// </summary>
        public FamilyType Family { get; }

        /// <summary>
        /// Response type.
        /// </summary>
        public FilterType Type { get; }

        /// <summary>
        /// Filters <paramref name="samples"/> in place, continuing from the state the previous call
        /// left.
        /// </summary>
        public void Process(double[] samples)
        {
            cascade.Process(samples);
        }

        /// <summary>
        /// Sets the filter state to the steady state of a constant input of <paramref name="level"/>
        /// (0: cleared).
        /// </summary>
        public void Reset(double level = 0)
        {
            cascade.Reset(level);
        }

        private static IEnumerable<double[]> Design(FamilyType family, FilterType type, ParamsNet p)
        {
            double nyquist = p.SampleRate / 2;
            double f = p.Frequency / p.SampleRate;

            if (family == FamilyType.Notch)
            {
                if (p.Frequency >= nyquist)
                    return new double[0][];
                double q = p.BandwidthHz > 0 ? p.Frequency / p.BandwidthHz : DefaultNotchQ;
                var tf = DesignFilter.IirNotch(f, q);
                return new[] { Section(tf.Numerator, tf.Denominator) };
            }

            if (p.Order < 1)
                throw new ArgumentException("The order must be at least 1.", nameof(p));

            double low = f, high = f;
            if (type == FilterType.BandPass || type == FilterType.Notch)
            {
                if (!(p.BandwidthHz > 0) || p.BandwidthHz >= 2 * p.Frequency)
                    throw new ArgumentException("The band must have a positive width and a positive lower edge.", nameof(p));
                low = (p.Frequency - p.BandwidthHz / 2) / p.SampleRate;
                high = (p.Frequency + p.BandwidthHz / 2) / p.SampleRate;
            }

            switch (type)
            {
                case FilterType.LowPass when f >= 0.5:
                    return new double[0][];
                case FilterType.HighPass when f >= 0.5:
                    return new[] { new double[] { 0, 0, 0, 1, 0, 0 } };
                case FilterType.BandPass when low >= 0.5:
                    return new[] { new double[] { 0, 0, 0, 1, 0, 0 } };
                case FilterType.BandPass when high >= 0.5:
                    type = FilterType.HighPass;
                    f = low;
                    break;
                case FilterType.Notch when low >= 0.5:
                    return new double[0][];
                case FilterType.Notch when high >= 0.5:
                    type = FilterType.LowPass;
                    f = low;
                    break;
            }

            Prototype(family, p, out var poles, out var zeros);
            TransferFunction design;
            double reference;
            switch (type)
            {
                case FilterType.LowPass:
                    design = DesignFilter.IirLpTf(f, poles, zeros);
                    reference = 0;
                    break;
                case FilterType.HighPass:
                    design = DesignFilter.IirHpTf(f, poles, zeros);
                    reference = Math.PI;
                    break;
                case FilterType.BandPass:
                    design = DesignFilter.IirBpTf(low, high, poles, zeros);
                    // The centre of the band in the warped frequency maps to the prototype's DC.
                    reference = 2 * Math.Atan(Math.Sqrt(Math.Tan(Math.PI * low) * Math.Tan(Math.PI * high)));
                    break;
                default:
                    design = DesignFilter.IirBsTf(low, high, poles, zeros);
                    reference = 0;
                    break;
            }

            var sections = DesignFilter.TfToSos(design).Select(s => Section(s.Numerator, s.Denominator)).ToList();

            // The gain at the frequency that maps to the prototype's DC is set here, independent of
            // how the sections share it; even-order equiripple pass bands start at -RippleDb there.
            bool rippleAtDc = (family == FamilyType.ChebyshevI || family == FamilyType.Elliptic) && p.Order % 2 == 0;
            double target = rippleAtDc ? Math.Pow(10, -p.RippleDb / 20) : 1;
            double gain = Magnitude(sections, reference);
            for (int i = 0; i < 3; i++)
                sections[0][i] *= target / gain;
            return sections;
        }

        private static void Prototype(FamilyType family, ParamsNet p, out Complex[] poles, out Complex[] zeros)
        {
            zeros = null;
            switch (family)
            {
                case FamilyType.Butterworth:
                    poles = NWaves.Filters.Butterworth.PrototypeButterworth.Poles(p.Order);
                    break;
                case FamilyType.ChebyshevI:
                    poles = NWaves.Filters.ChebyshevI.PrototypeChebyshevI.Poles(p.Order, p.RippleDb);
                    break;
                case FamilyType.Chebyshev2:
                    // NWaves puts the stop-band edge at 1 and takes the ripple of 1 - |H|^2 there;
                    // this ripple gives the requested stop-band attenuation. The prototype is then
                    // widened so that its -3 dB point is at 1, like the other monotonic families.
                    double stop = Math.Pow(10, p.StopDb / 10) - 1;
                    double ripple = 10 * Math.Log10(1 + 1 / stop);
                    double widen = Math.Cosh(MathNet.Numerics.Trig.Acosh(Math.Sqrt(stop)) / p.Order);
                    poles = NWaves.Filters.ChebyshevII.PrototypeChebyshevII.Poles(p.Order, ripple).Select(x => x * widen).ToArray();
                    zeros = NWaves.Filters.ChebyshevII.PrototypeChebyshevII.Zeros(p.Order).Select(x => x * widen).ToArray();
                    break;
                case FamilyType.Elliptic when p.Order == 1:
                    // The first-order elliptic response equals the first-order Chebyshev I one
                    // (NWaves' elliptic design needs an order of at least 2).
                    poles = NWaves.Filters.ChebyshevI.PrototypeChebyshevI.Poles(1, p.RippleDb);
                    break;
                case FamilyType.Elliptic:
                    poles = NWaves.Filters.Elliptic.PrototypeElliptic.Poles(p.Order, p.RippleDb, p.StopDb);
                    zeros = NWaves.Filters.Elliptic.PrototypeElliptic.Zeros(p.Order, p.RippleDb, p.StopDb);
                    break;
                case FamilyType.Bessel:
                    // NWaves normalises the Bessel prototype by its delay; here its -3 dB point is
                    // moved to 1 like that of the other monotonic families.
                    poles = NWaves.Filters.Bessel.PrototypeBessel.Poles(p.Order);
                    double cutoff = HalfPowerFrequency(poles);
                    poles = poles.Select(x => x / cutoff).ToArray();
                    break;
                case FamilyType.Legendre:
                    poles = LegendrePrototype.Poles(p.Order);
                    break;
                default:
                    throw new ArgumentException("No prototype for family " + family + ".", nameof(family));
            }
        }

        /// <summary>
        /// Frequency where the all-pole prototype with DC gain 1 falls to -3 dB (bisection).
        /// </summary>
        private static double HalfPowerFrequency(Complex[] poles)
        {
            Func<double, double> power = w =>
            {
                double h = 1;
                foreach (var pole in poles)
                    h *= pole.Magnitude / (new Complex(0, w) - pole).Magnitude;
                return h * h;
            };
            double lo = 0, hi = 1;
            while (power(hi) > 0.5)
                hi *= 2;
            for (int i = 0; i < 100; i++)
            {
                double mid = (lo + hi) / 2;
                if (power(mid) > 0.5)
                    lo = mid;
                else
                    hi = mid;
            }
            return (lo + hi) / 2;
        }

        private static double[] Section(double[] b, double[] a)
        {
            var s = new double[6];
            for (int i = 0; i < Math.Min(3, b.Length); i++)
                s[i] = b[i];
            for (int i = 0; i < Math.Min(3, a.Length); i++)
                s[3 + i] = a[i];
            return s;
        }

        private static double Magnitude(IEnumerable<double[]> sections, double omega)
        {
            var z1 = Complex.FromPolarCoordinates(1, -omega);
            var z2 = z1 * z1;
            var h = Complex.One;
            foreach (var s in sections)
                h *= (s[0] + s[1] * z1 + s[2] * z2) / (s[3] + s[4] * z1 + s[5] * z2);
            return h.Magnitude;
        }
    }
}
