// Stand-in for TeeChart (commercial chart, no registry serves it): export of the chart as PNG, JPEG, BMP or PDF.
// The chart is drawn into a bitmap of the requested size with GDI+; the PDF is one page holding that bitmap as
// a JPEG image.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;

namespace Steema.TeeChart
{
    /// <summary>
    /// The export functions of a chart.
    /// </summary>
    public class ChartExport
    {
        internal ChartExport(Chart chart)
        {
            Image = new ImageExport(chart);
        }

        /// <summary>Export as an image.</summary>
        public ImageExport Image { get; }
    }

    /// <summary>
    /// The image formats a chart exports to.
    /// </summary>
    public class ImageExport
    {
        internal ImageExport(Chart chart)
        {
            PNG = new RasterFormat(chart, ImageFormat.Png);
            JPEG = new RasterFormat(chart, ImageFormat.Jpeg);
            Bitmap = new RasterFormat(chart, ImageFormat.Bmp);
            PDF = new PDFFormat(chart);
        }

        /// <summary>PNG export.</summary>
        public ImageExportFormat PNG { get; }

        /// <summary>JPEG export.</summary>
        public ImageExportFormat JPEG { get; }

        /// <summary>BMP export.</summary>
        public ImageExportFormat Bitmap { get; }

        /// <summary>PDF export (one page with the chart as an image).</summary>
        public ImageExportFormat PDF { get; }
    }

    /// <summary>
    /// One export format with the size of the exported image.
    /// </summary>
    public abstract class ImageExportFormat
    {
        /// <summary>The chart exported.</summary>
        protected readonly Chart Chart;

        /// <summary>Creates the format for chart.</summary>
        protected ImageExportFormat(Chart chart)
        {
            Chart = chart;
        }

        /// <summary>Width in pixels; 0 takes the control's width.</summary>
        public int Width { get; set; }

        /// <summary>Height in pixels; 0 takes the control's height.</summary>
        public int Height { get; set; }

        /// <summary>
        /// Writes the chart to stream. The stream stays open; a seekable stream is left at the start of what was
        /// written, so the image can be read back from it directly.
        /// </summary>
        public void Save(Stream stream)
        {
            long start = stream.CanSeek ? stream.Position : 0;
            using (Bitmap bitmap = Render())
            {
                Write(bitmap, stream);
            }
            if (stream.CanSeek)
            {
                stream.Position = start;
            }
        }

        /// <summary>
        /// Writes the chart to a file.
        /// </summary>
        public void Save(string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                Save(stream);
            }
        }

        /// <summary>
        /// The chart drawn into a new bitmap of the export size.
        /// </summary>
        public Bitmap Render()
        {
            int w = Width > 0 ? Width : (Chart.Parent != null && Chart.Parent.Width > 0 ? Chart.Parent.Width : 400);
            int h = Height > 0 ? Height : (Chart.Parent != null && Chart.Parent.Height > 0 ? Chart.Parent.Height : 250);
            var bitmap = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                Chart.Draw(g, new Rectangle(0, 0, w, h));
            }
            // The layout now fits the image; the control lays out again for its own size.
            Chart.ResetLayout();
            Chart.Invalidate();
            return bitmap;
        }

        /// <summary>Encodes bitmap into stream.</summary>
        protected abstract void Write(Bitmap bitmap, Stream stream);
    }

    /// <summary>
    /// PNG, JPEG or BMP export through GDI+.
    /// </summary>
    public class RasterFormat : ImageExportFormat
    {
        private readonly ImageFormat format;

        internal RasterFormat(Chart chart, ImageFormat format) : base(chart)
        {
            this.format = format;
        }

        /// <inheritdoc/>
        protected override void Write(Bitmap bitmap, Stream stream)
        {
            bitmap.Save(stream, format);
        }
    }

    /// <summary>
    /// PDF export: a single page of the image's size (1 pixel = 1 point) showing the chart.
    /// </summary>
    public class PDFFormat : ImageExportFormat
    {
        internal PDFFormat(Chart chart) : base(chart)
        {
        }

        /// <inheritdoc/>
        protected override void Write(Bitmap bitmap, Stream stream)
        {
            byte[] jpeg;
            using (var buffer = new MemoryStream())
            {
                bitmap.Save(buffer, ImageFormat.Jpeg);
                jpeg = buffer.ToArray();
            }
            int w = bitmap.Width;
            int h = bitmap.Height;
            string content = string.Format(CultureInfo.InvariantCulture, "q {0} 0 0 {1} 0 0 cm /Im1 Do Q\n", w, h);
            var pdf = new MemoryStream();
            var offsets = new long[6];
            Action<string> text = s =>
            {
                byte[] b = Encoding.ASCII.GetBytes(s);
                pdf.Write(b, 0, b.Length);
            };
            text("%PDF-1.4\n");
            offsets[1] = pdf.Position;
            text("1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
            offsets[2] = pdf.Position;
            text("2 0 obj\n<< /Type /Pages /Kids [3 0 R] /Count 1 >>\nendobj\n");
            offsets[3] = pdf.Position;
            text(string.Format(CultureInfo.InvariantCulture,
                "3 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /XObject << /Im1 4 0 R >> >> /Contents 5 0 R >>\nendobj\n", w, h));
            offsets[4] = pdf.Position;
            text(string.Format(CultureInfo.InvariantCulture,
                "4 0 obj\n<< /Type /XObject /Subtype /Image /Width {0} /Height {1} /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length {2} >>\nstream\n",
                w, h, jpeg.Length));
            pdf.Write(jpeg, 0, jpeg.Length);
            text("\nendstream\nendobj\n");
            offsets[5] = pdf.Position;
            text(string.Format(CultureInfo.InvariantCulture, "5 0 obj\n<< /Length {0} >>\nstream\n{1}endstream\nendobj\n", content.Length, content));
            long xref = pdf.Position;
            var table = new StringBuilder("xref\n0 6\n0000000000 65535 f \n");
            for (int i = 1; i <= 5; i++)
            {
                table.Append(offsets[i].ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            }
            table.Append("trailer\n<< /Size 6 /Root 1 0 R >>\nstartxref\n").Append(xref.ToString(CultureInfo.InvariantCulture)).Append("\n%%EOF\n");
            text(table.ToString());
            pdf.Position = 0;
            pdf.CopyTo(stream);
        }
    }
}
