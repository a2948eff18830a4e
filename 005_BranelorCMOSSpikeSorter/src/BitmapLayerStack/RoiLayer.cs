using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using Branelor.CMOS.Base;

namespace Branelor.CMOS.SpikeSorter.BitmapLayerStack
{
    /// <summary>
    /// A layer showing ROIs on the chip: the sensors of each listed ROI are painted in
    /// <see cref="RoiColor"/> (or, if that is empty, in the ROI's own colour) on a
    /// <see cref="BackColor"/> canvas. By default the bitmap has one pixel per sensor of the
    /// reference frame.
    /// </summary>
    internal class RoiLayer : IBitmapLayer
    {
        private readonly AutoResetEvent accessLock = new AutoResetEvent(true);
        private Bitmap bitmap;
        private bool dirty = true;

        /// <summary>
        /// Distinct colours for neighbouring ROI indices.
        /// </summary>
        private static readonly Color[] palette =
        {
            Color.FromArgb(31, 119, 180), Color.FromArgb(255, 127, 14), Color.FromArgb(44, 160, 44),
            Color.FromArgb(214, 39, 40), Color.FromArgb(148, 103, 189), Color.FromArgb(140, 86, 75),
            Color.FromArgb(227, 119, 194), Color.FromArgb(127, 127, 127), Color.FromArgb(188, 189, 34),
            Color.FromArgb(23, 190, 207)
        };

        /// <summary>
        /// The ROIs drawn; the list is kept by reference, so a caller may change it (under
        /// <see cref="Lock"/>) and then call <see cref="Update"/>.
        /// </summary>
        protected List<RoiInfo> Rois { get; private set; } = new List<RoiInfo>();

        /// <summary>
        /// The sensor frame the ROIs lie in (1-based).
        /// </summary>
        protected Branelor.DataStream.Frame ReferenceFrame { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="referenceFrame">The sensor frame the ROIs lie in (1-based).</param>
        public RoiLayer(Branelor.DataStream.Frame referenceFrame)
        {
            ReferenceFrame = referenceFrame;
            Width = referenceFrame.Width;
            Height = referenceFrame.Height;
            Visible = true;
            Opacity = 1f;
            BackColor = Color.White;
            RoiColor = Color.Empty;
            PerformAlphaBlending = true;
        }

        /// <inheritdoc/>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Width of the bitmap (pixels).
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Height of the bitmap (pixels).
        /// </summary>
        public int Height { get; set; }

        /// <inheritdoc/>
        public float Opacity { get; set; }

        /// <inheritdoc/>
        public bool Visible { get; set; }

        /// <inheritdoc/>
        public Color BackColor { get; set; }

        /// <summary>
        /// Colour of all ROIs; <see cref="Color.Empty"/> paints each ROI in its own colour.
        /// </summary>
        public Color RoiColor { get; set; }

        /// <summary>
        /// If true the ROI colour is blended over the background; if false it replaces the
        /// background (so a transparent ROI colour cuts a hole).
        /// </summary>
        public bool PerformAlphaBlending { get; set; }

        /// <summary>
        /// Makes the drawing information of ROIs: their index, a distinct colour and their edge
        /// pixels (sensor coordinates).
        /// </summary>
        /// <param name="rois">The ROIs.</param>
        public static List<RoiInfo> MakeRoiInfos(List<SpatialRoi> rois)
        {
            var infos = new List<RoiInfo>(rois.Count);
            for (int i = 0; i < rois.Count; i++)
            {
                var edges = rois[i].SensorCount > 0 ? EdgeDetector.FindEdgePixels(new RoiWrapper(rois[i])) : null;
                infos.Add(new RoiInfo(i, rois[i], GetRoiColor(i), edges));
            }
            return infos;
        }

        /// <summary>
        /// Sets the list of ROIs to draw (kept by reference).
        /// </summary>
        public void SetRois(List<RoiInfo> rois)
        {
            Rois = rois ?? new List<RoiInfo>();
            dirty = true;
        }

        /// <summary>
        /// The layer's bitmap, redrawn first if the content or the size changed.
        /// </summary>
        public virtual Bitmap GetBitmap()
        {
            if (dirty || bitmap == null || bitmap.Width != Math.Max(1, Width) || bitmap.Height != Math.Max(1, Height))
            {
                var old = bitmap;
                bitmap = DrawBitmap();
                dirty = false;
                old?.Dispose();
            }
            return bitmap;
        }

        /// <inheritdoc/>
        public void Update()
        {
            dirty = true;
        }

        /// <inheritdoc/>
        public void Lock()
        {
            accessLock.WaitOne();
        }

        /// <inheritdoc/>
        public void Unlock()
        {
            accessLock.Set();
        }

        /// <summary>
        /// Draws a new bitmap of the ROIs.
        /// </summary>
        protected virtual Bitmap DrawBitmap()
        {
            var bm = new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
            using (var g = Graphics.FromImage(bm))
            {
                g.CompositingMode = CompositingMode.SourceCopy;
                using (var background = new SolidBrush(BackColor))
                {
                    g.FillRectangle(background, 0, 0, bm.Width, bm.Height);
                }
                g.CompositingMode = PerformAlphaBlending ? CompositingMode.SourceOver : CompositingMode.SourceCopy;
                foreach (var info in Rois)
                {
                    using (var brush = new SolidBrush(RoiColor.IsEmpty ? info.Color : RoiColor))
                    {
                        foreach (var sensor in info.Roi.GetSensors())
                        {
                            g.FillRectangle(brush, GetSensorRectangle(sensor, bm.Width, bm.Height));
                        }
                    }
                }
            }
            return bm;
        }

        /// <summary>
        /// The pixels of a sensor (0-based chip coordinates) in a bitmap of the given size covering
        /// the reference frame.
        /// </summary>
        protected Rectangle GetSensorRectangle(Point2 sensor, int width, int height)
        {
            int col = sensor.X - (ReferenceFrame.Left - 1);
            int row = sensor.Y - (ReferenceFrame.Top - 1);
            int x0 = col * width / ReferenceFrame.Width;
            int x1 = (col + 1) * width / ReferenceFrame.Width;
            int y0 = row * height / ReferenceFrame.Height;
            int y1 = (row + 1) * height / ReferenceFrame.Height;
            return new Rectangle(x0, y0, Math.Max(1, x1 - x0), Math.Max(1, y1 - y0));
        }

        /// <summary>
        /// Disposes the bitmap; do not use the layer afterwards.
        /// </summary>
        public virtual void Dispose()
        {
            IsDisposed = true;
            bitmap?.Dispose();
            bitmap = null;
            accessLock.Dispose();
        }

        /// <summary>
        /// A colour for the ROI of the given index, cycling through ten distinct colours.
        /// </summary>
        private static Color GetRoiColor(int index)
        {
            return palette[index % palette.Length];
        }
    }
}
