using System;
using System.Collections.Generic;
using System.Drawing;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// Colours that are easy to tell apart.
    /// </summary>
    public static class DistinguishableColors
    {
        /// <summary>
        /// Makes count colours: hues a golden-ratio turn apart, alternating between a bright and a dark shade. The
        /// k-th colour does not depend on count.
        /// </summary>
        public static List<Color> Create(int count)
        {
            var colors = new List<Color>();
            for (int k = 0; k < count; k++)
            {
                double hue = (0.6 + k * 0.618033988749895) % 1d;
                colors.Add(FromHsv(hue * 6d, 0.9, k % 2 == 0 ? 0.85 : 0.6));
            }
            return colors;
        }

        /// <summary>
        /// A colour from hue (0..6, one unit per sixth of the circle), saturation and value (0..1).
        /// </summary>
        private static Color FromHsv(double hue, double saturation, double value)
        {
            int sector = (int)Math.Floor(hue) % 6;
            double f = hue - Math.Floor(hue);
            int v = (int)Math.Round(255 * value);
            int p = (int)Math.Round(255 * value * (1 - saturation));
            int q = (int)Math.Round(255 * value * (1 - saturation * f));
            int t = (int)Math.Round(255 * value * (1 - saturation * (1 - f)));
            switch (sector)
            {
                case 0:
                    return Color.FromArgb(v, t, p);
                case 1:
                    return Color.FromArgb(q, v, p);
                case 2:
                    return Color.FromArgb(p, v, t);
                case 3:
                    return Color.FromArgb(p, q, v);
                case 4:
                    return Color.FromArgb(t, p, v);
                default:
                    return Color.FromArgb(v, p, q);
            }
        }
    }
}
