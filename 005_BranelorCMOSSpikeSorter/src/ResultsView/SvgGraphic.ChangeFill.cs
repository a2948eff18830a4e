using System.Drawing;
using Svg;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    partial class SvgGraphic
    {
        /// <summary>
        /// Gives every element of the subtree whose fill is the source colour the target colour
        /// instead. The alpha of a colour is the element's fill opacity, so a half-transparent state
        /// colour is found again on the next swap.
        /// </summary>
        /// <param name="el">Root of the subtree.</param>
        /// <param name="source">Old fill colour (with alpha).</param>
        /// <param name="target">New fill colour (with alpha).</param>
        private void ChangeFill(SvgElement el, Color source, Color target)
        {
            if (el.Fill is SvgColourServer colourServer)
            {
                var c = colourServer.Colour;
                int alpha = (int)System.Math.Round(el.FillOpacity * c.A);
                if (c.R == source.R && c.G == source.G && c.B == source.B && alpha == source.A)
                {
                    el.Fill = new SvgColourServer(Color.FromArgb(255, target));
                    el.FillOpacity = target.A / 255f;
                }
            }

            foreach (var child in el.Children)
            {
                ChangeFill(child, source, target);
            }
        }
    }
}
