using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.Dsp
{
    /// <summary>
    /// A cascade of second-order IIR sections (transposed direct form II, double precision) whose
    /// state carries over from one call of <see cref="Process"/> to the next, so a signal gives
    /// the same output whether it comes in one piece or in consecutive chunks.
    /// </summary>
    public class BiquadCascade
    {
        private readonly double[][] sections;
        private readonly double[] z1;
        private readonly double[] z2;

        /// <summary>
        /// Creates the cascade from sections {b0, b1, b2, a0, a1, a2}; each is normalised by its a0.
        /// </summary>
        public BiquadCascade(IEnumerable<double[]> sections)
        {
            this.sections = sections.Select(s =>
            {
                if (s.Length != 6 || s[3] == 0)
                    throw new ArgumentException("A section needs {b0, b1, b2, a0, a1, a2} with a0 != 0.");
                return new[] { s[0] / s[3], s[1] / s[3], s[2] / s[3], s[4] / s[3], s[5] / s[3] };
            }).ToArray();
            z1 = new double[this.sections.Length];
            z2 = new double[this.sections.Length];
        }

        /// <summary>
        /// Creates a cascade with the sections of <paramref name="other"/> and a cleared state.
        /// </summary>
        public BiquadCascade(BiquadCascade other)
            : this(other.sections.Select(c => new[] { c[0], c[1], c[2], 1, c[3], c[4] }))
        {
        }

        /// <summary>
        /// Filters <paramref name="samples"/> in place.
        /// </summary>
        public void Process(double[] samples)
        {
            for (int s = 0; s < sections.Length; s++)
            {
                var c = sections[s];
                double b0 = c[0], b1 = c[1], b2 = c[2], a1 = c[3], a2 = c[4];
                double s1 = z1[s], s2 = z2[s];
                for (int i = 0; i < samples.Length; i++)
                {
                    double x = samples[i];
                    double y = b0 * x + s1;
                    s1 = b1 * x - a1 * y + s2;
                    s2 = b2 * x - a2 * y;
                    samples[i] = y;
                }
                z1[s] = s1;
                z2[s] = s2;
            }
        }

        /// <summary>
        /// Sets the state that a constant input of <paramref name="level"/> leaves (0: as before the
        /// first sample), so that a signal starting at that level enters without a step.
        /// </summary>
        public void Reset(double level = 0)
        {
            for (int s = 0; s < sections.Length; s++)
            {
                var c = sections[s];
                double y = level * (c[0] + c[1] + c[2]) / (1 + c[3] + c[4]);
                z2[s] = c[2] * level - c[4] * y;
                z1[s] = c[1] * level - c[3] * y + z2[s];
                level = y;
            }
        }
    }
}
