using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;

namespace Branelor.MeaTrace
{
    /// <summary>
    /// Paints many overlaid cutouts (short waveforms of equal length) into an image, off the UI thread. Values are
    /// multiplied by <see cref="ConversionFactor"/> and drawn on the axes AxisXMin..AxisXMin+AxisXSpan (time) and
    /// AxisYMin..AxisYMin+AxisYSpan (converted value).
    /// </summary>
    public class OverlayTraceCreator
    {
        private const int Margin = 2;
        private readonly object sync = new object();
        private readonly List<Tuple<long[], int, Color>> cutouts = new List<Tuple<long[], int, Color>>();
        private Size size;
        private bool hasValues;

        /// <summary>
        /// Whether lines are drawn anti-aliased.
        /// </summary>
        public bool UseAntiAliasing { get; set; }

        /// <summary>
        /// Time at the left edge, in signal time units.
        /// </summary>
        public int AxisXMin { get; set; }

        /// <summary>
        /// Time from the left to the right edge, in signal time units.
        /// </summary>
        public long AxisXSpan { get; set; }

        /// <summary>
        /// Converted value at the bottom edge.
        /// </summary>
        public int AxisYMin { get; set; }

        /// <summary>
        /// Converted value from the bottom to the top edge.
        /// </summary>
        public int AxisYSpan { get; set; }

        /// <summary>
        /// Factor from the cutout values to converted values.
        /// </summary>
        public int ConversionFactor { get; set; } = 1;

        /// <summary>
        /// Time between two samples of a cutout, in signal time units.
        /// </summary>
        public long Tick { get; set; }

        /// <summary>
        /// Lowest converted value of the cutouts added (0 without cutouts).
        /// </summary>
        public int ConvertedYMin { get; private set; }

        /// <summary>
        /// Highest converted value of the cutouts added (0 without cutouts).
        /// </summary>
        public int ConvertedYMax { get; private set; }

        /// <summary>
        /// Sets the size of the image painted into.
        /// </summary>
        public void SetSize(int width, int height)
        {
            lock (sync)
            {
                size = new Size(width, height);
            }
        }

        /// <summary>
        /// The rectangle of the image the cutouts of the given sample count are drawn in: inside a small margin,
        /// with width 0 when it has fewer pixel columns than samples.
        /// </summary>
        public Rectangle GetDrawArea(int samples)
        {
            lock (sync)
            {
                int width = Math.Max(0, size.Width - 2 * Margin);
                if (width < samples)
                {
                    width = 0;
                }
                return new Rectangle(Margin, Margin, width, Math.Max(0, size.Height - 2 * Margin));
            }
        }

        /// <summary>
        /// Removes all cutouts.
        /// </summary>
        public void Clear()
        {
            lock (sync)
            {
                cutouts.Clear();
                hasValues = false;
                ConvertedYMin = 0;
                ConvertedYMax = 0;
            }
        }

        /// <summary>
        /// Adds cutouts drawn in one colour; their first sample is offset (signal time units) after AxisXMin.
        /// Cutouts added later are drawn over earlier ones.
        /// </summary>
        public void AddCutoutList(List<long[]> list, int offset, Color color)
        {
            lock (sync)
            {
                foreach (long[] cutout in list)
                {
                    foreach (long value in cutout)
                    {
                        long converted = value * ConversionFactor;
                        ConvertedYMin = (int)(hasValues ? Math.Min(ConvertedYMin, converted) : converted);
                        ConvertedYMax = (int)(hasValues ? Math.Max(ConvertedYMax, converted) : converted);
                        hasValues = true;
                    }
                    cutouts.Add(Tuple.Create(cutout, offset, color));
                }
            }
        }

        /// <summary>
        /// Paints the cutouts; stops early when token is cancelled.
        /// </summary>
        public void PaintToGraphics(Graphics g, CancellationToken token)
        {
            List<Tuple<long[], int, Color>> items;
            Rectangle area;
            lock (sync)
            {
                items = new List<Tuple<long[], int, Color>>(cutouts);
                int samples = 0;
                items.ForEach(c => samples = Math.Max(samples, c.Item1.Length));
                area = GetDrawArea(samples);
            }
            g.SmoothingMode = UseAntiAliasing ? SmoothingMode.AntiAlias : SmoothingMode.HighSpeed;
            var pens = new Dictionary<Color, Pen>();
            try
            {
                foreach (Tuple<long[], int, Color> cutout in items)
                {
                    if (token.IsCancellationRequested)
                    {
                        return;
                    }
                    if (!pens.TryGetValue(cutout.Item3, out Pen pen))
                    {
                        pen = new Pen(cutout.Item3);
                        pens.Add(cutout.Item3, pen);
                    }
                    var values = Array.ConvertAll(cutout.Item1, v => (double)v * ConversionFactor);
                    TracePainter.Draw(g, pen, area, values, AxisXMin + cutout.Item2, Tick, AxisXMin, AxisXSpan, AxisYMin, AxisYSpan);
                }
                g.Flush();
            }
            finally
            {
                foreach (Pen pen in pens.Values)
                {
                    pen.Dispose();
                }
            }
        }
    }
}
