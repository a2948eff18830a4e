/*
 * Loads an SVG document from a file path, an XmlDocument, a byte array or a stream. It renders the
 * document into a bitmap of any requested size and recolors its fills by passing each top-level
 * element to ChangeFill.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Xml;
using Svg;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    partial class SvgGraphic
    {
        SvgDocument svgDoc;

        public SvgGraphic(string path)
        {
            svgDoc = SvgDocument.Open(path);
        }

        public SvgGraphic(XmlDocument xml)
        {
            svgDoc = SvgDocument.Open(xml);
        }

        public SvgGraphic(byte[] resource)
        {
            var xml = new XmlDocument();
            // With no resolver, loading from the byte array does not fetch external DTDs or
            // entities.
            xml.XmlResolver = null;
            MemoryStream memStream = new MemoryStream(resource);
            xml.Load(memStream);
            svgDoc = SvgDocument.Open(xml);
        }

        public SvgGraphic(Stream s)
        {
            svgDoc = SvgDocument.Open<SvgDocument>(s);
        }

        public Bitmap GetBitmap(int width, int height)
        {
            // Zero sizes are raised to 1, because a Bitmap cannot have a zero dimension.
            width = width == 0 ? 1 : width;
            height = height == 0 ? 1 : height;
            var bitmap = new Bitmap(width, height);
            using (var renderer = SvgRenderer.FromImage(bitmap))
            {
                var size = svgDoc.GetDimensions();
                // X and Y are scaled independently, so aspect ratio is not kept. For example, a
                // 100×50 document drawn at 200×200 is scaled 2× and 4×.
                renderer.ScaleTransform(bitmap.Width / size.Width, bitmap.Height / size.Height, MatrixOrder.Append);
                svgDoc.Draw(renderer);
            }
            return bitmap;
        }

        /// <summary>
        /// sets all fill properties of this svg document to another color.
        /// </summary>
        /// <param name="source">old color</param>
        /// <param name="target">new color</param>
        public void ReplaceColor(Color source, Color target)
        {
            // Only direct children are passed here. Whether deeper elements are changed depends on
            // ChangeFill.
            foreach (var element in svgDoc.Children)
            {
                ChangeFill(element, source, target);
            }
        }
    }
}
