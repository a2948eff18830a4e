/*
 * Renders a horizontal time axis into a new bitmap for a span given in milliseconds, with labels
 * in seconds. CreateAxis draws a line along the top edge and asks GetIncrement for a round tick
 * spacing of about one tick per 145 px. It starts at the first multiple of that spacing at or
 * after from. For each tick it maps the time to a pixel with GetPixelPosition, then draws a short
 * tick and a label centred under it.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    internal static class NavAxisCreator
    {
        static private Font defaultFont = new Font(FontFamily.GenericSansSerif, 7.5f, FontStyle.Regular);

        /// <summary>
        /// The increment, once rounded, must be at least 1 ms. With from equal to to it rounds to
        /// 0, and from % ticInc throws DivideByZeroException. The returned bitmap is new and
        /// belongs to the caller.
        /// </summary>
        public static Bitmap CreateAxis(long from, long to, int width, int height)
        {
            var axis = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(axis))
            {
                DrawAxisLine(g, width);
                long duration = to - from;
                long ticInc = (long)Math.Round(GetIncrement(duration, width));
                // Example: from 1500 with ticInc 2000 gives Ceiling(0.75) * 2000 = 2000 as the
                // first tick.
                long ticPosInMs = from % ticInc == 0 ? from : ((long)Math.Ceiling((double)from / ticInc) * ticInc);
                while (ticPosInMs <= to)
                {
                    // Example: from 1500, to 11500, width 580: the tick at 2000 lands at 579 * 500
                    // / 10000 = 28 px.
                    int ticPosInPx = GetPixelPosition(duration, ticPosInMs - from, width);
                    ticPosInPx = Math.Max(0, ticPosInPx);
                    ticPosInPx = Math.Min(ticPosInPx, width - 1);
                    DrawAxisTick(g, ticPosInPx, height / 4);

                    var label = DoubleToString(ticPosInMs / 1000.0, 2);
                    DrawAxisLabel(g, ticPosInPx, height / 4 * 3, width, label);
                    ticPosInMs += ticInc;
                }
            }
            return axis;
        }

        private static void DrawAxisLine(Graphics g, int width)
        {
            using (Pen pen = new Pen(Color.Black))
            {
                g.DrawLine(pen, new Point(0, 0), new Point(width, 0));
            }
        }

        private static void DrawAxisTick(Graphics g, int x, int tickHeight)
        {
            using (Pen pen = new Pen(Color.Gray))
            {
                g.DrawLine(pen, new Point(x, 0), new Point(x, tickHeight));
            }
        }

        private static void DrawAxisLabel(Graphics g, float x, int y, int width, string text)
        {
            using (SolidBrush settingsBrush = new SolidBrush(Color.Black))
            {
                SizeF textSize = g.MeasureString(text, defaultFont);
                // Centres the label on the tick, then pulls it back inside the bitmap at either
                // edge.
                x = Math.Max(0, x - (textSize.Width / 2));
                x = Math.Min(width - textSize.Width, x);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                g.DrawString(text, defaultFont, settingsBrush, x, y - (textSize.Height / 2));
            }
        }

        //---------------------------------------------------------------------
        // Get the matching axis increment for a given duration and display width.
        //
        private static double GetIncrement(long duration, int width)
        {
            // Example: 10000 ms over 580 px gives incRaw 2500 and incExp 0.001; the scaled value
            // 2.5 picks multiplier 2, so the increment is 2000 ms. For positive durations the
            // result is 1, 2 or 5 times a power of ten.
            double incRaw = duration / (width / 145.0);  // tick approx every 145 px
            double incExp = Math.Pow(10, -Math.Floor(Math.Log10(incRaw)));
            double multiplier = 1;
            if (incRaw * incExp > 5) multiplier = 5;
            else if (incRaw * incExp > 2) multiplier = 2;
            return multiplier / incExp;
        }

        //---------------------------------------------------------------------
        // Adapted from FastLine
        //  Calculates the drawing position in pixels based on a plotting value
        //  and the axis settings.
        //
        private static int GetPixelPosition(long duration, long value, int width)
        {
            // The arithmetic is in long and truncates. A value equal to duration maps to width -
            // 1.
            return (int)((width - 1) * value / duration);
        }

        //---------------------------------------------------------------------
        //Round double to set number of decimal places
        //
        private static string DoubleToString(double originalDouble, int decimalPlaces)
        {
            // Invariant culture keeps '.' as the decimal separator; for example, 1250 ms becomes
            // 1.25.
            return Math.Round(originalDouble, decimalPlaces, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
        }
    }
}
