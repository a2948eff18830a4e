// Stand-in for the commercial Syncfusion WinForms library (not served by any registry here): drawing helpers
// shared by the grid and docking manager stand-ins, written from the callers in 001_CMOSMEATools only.
using System;
using System.Drawing;

namespace Syncfusion.Windows.Forms
{
    /// <summary>
    /// Small drawing helpers of the grid and docking stand-ins.
    /// </summary>
    public static class DrawingTools
    {
        /// <summary>
        /// Lays the translucent colour <paramref name="overlay"/> over the opaque colour
        /// <paramref name="background"/> (as a selection colour with alpha is drawn over a cell).
        /// </summary>
        public static Color Blend(Color background, Color overlay)
        {
            float alpha = overlay.A / 255f;
            return Color.FromArgb(
                255,
                (int)Math.Round(background.R + (overlay.R - background.R) * alpha),
                (int)Math.Round(background.G + (overlay.G - background.G) * alpha),
                (int)Math.Round(background.B + (overlay.B - background.B) * alpha));
        }

        /// <summary>
        /// Creates the string format for text in a cell or tab: the given alignments and trimming,
        /// wrapped only when <paramref name="wrap"/> is true.
        /// </summary>
        public static StringFormat CreateFormat(StringAlignment horizontal, StringAlignment vertical, StringTrimming trimming, bool wrap)
        {
            StringFormat format = new StringFormat();
            format.Alignment = horizontal;
            format.LineAlignment = vertical;
            format.Trimming = trimming;
            if (!wrap)
            {
                format.FormatFlags |= StringFormatFlags.NoWrap;
            }
            return format;
        }
    }
}
