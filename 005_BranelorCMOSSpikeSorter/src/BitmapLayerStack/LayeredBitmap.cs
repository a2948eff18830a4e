using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Branelor.CMOS.SpikeSorter.BitmapLayerStack
{
    /// <summary>
    /// Class which represents a stacked Bitmap consisting
    /// of BitmapLayers
    /// All BitmapLayers must have the same size
    /// </summary>
    internal class LayeredBitmap : List<IBitmapLayer>
    {
        /// <summary>
        /// Is Layer Disposed
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Width of the layers and LayeredBitmap
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Height of the layers and LayeredBitmap
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="width">The Width</param>
        /// <param name="height">The Height</param>
        public LayeredBitmap(int width, int height)
        {
            Width = width;
            Height = height;
            IsDisposed = false;
        }

        /// <summary>
        /// Draws the StackedBitmap to a the '<paramref name="g"/>'
        /// Getting the BitmapLayers with opacity
        /// </summary>
        /// <param name="g"></param>
        public void DrawToGraphics(Graphics g)
        {
            g.CompositingMode = CompositingMode.SourceOver;
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            //Draw the bitmaps to one bitmap
            foreach (var item in this)
            {
                // A hidden, fully transparent or disposed layer is skipped without taking its
                // lock.
                if (!item.Visible || item.Opacity <= 0 || item.IsDisposed)
                    continue;
                item.Lock();
                try
                {
                    var bmp = item.GetBitmap();
                    if (item.Opacity < 1)
                    {
                        ColorMatrix matrix = new ColorMatrix();
                        // Matrix33 scales the alpha channel, so 0.5 draws the layer at half its
                        // own alpha.
                        matrix.Matrix33 = item.Opacity;
                        ImageAttributes attributes = new ImageAttributes();
                        attributes.SetColorMatrix(matrix, ColorMatrixFlag.Default,
                            ColorAdjustType.Bitmap);
                        //bitmap-size with opacity
                        g.DrawImage(bmp, new Rectangle(0, 0, Width, Height),
                            0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, attributes);
                    }
                    else
                    {
                        g.DrawImage(bmp, new Rectangle(0, 0, Width, Height),
                            0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel);
                    }

                    // This layer builds a new bitmap on each GetBitmap call, so the copy must be
                    // freed after drawing.
                    if (item is MaskedAnimationLayer)
                        bmp.Dispose();
                }
                catch (Exception e)
                {
                    // Drawing errors are only logged, so one failing layer does not stop the rest
                    // of the stack.
                    Console.WriteLine(e.Message);
                }
                finally
                {
                    item.Unlock();
                }
            }
        }

        /// <summary>
        /// Dispose the LayeredBitmap
        /// Do not use this objekt after f-call
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            foreach (var item in this)
            {
                item.Dispose();
            }
        }
    }
}
