using System;
using System.Drawing;

namespace Branelor.CMOS.SpikeSorter.BitmapLayerStack
{
    /// <summary>
    /// One layer of a <see cref="LayeredBitmap"/>. The layer is locked while its bitmap is read or
    /// its content changes.
    /// </summary>
    public interface IBitmapLayer : IDisposable
    {
        /// <summary>
        /// True once the layer is disposed.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Width of the layer's bitmap (pixels).
        /// </summary>
        int Width { get; }

        /// <summary>
        /// Height of the layer's bitmap (pixels).
        /// </summary>
        int Height { get; }

        /// <summary>
        /// Opacity the layer is drawn with, 0 to 1.
        /// </summary>
        float Opacity { get; set; }

        /// <summary>
        /// Whether the layer is drawn.
        /// </summary>
        bool Visible { get; set; }

        /// <summary>
        /// Background colour of the layer.
        /// </summary>
        Color BackColor { get; set; }

        /// <summary>
        /// The layer's bitmap; call while holding <see cref="Lock"/>.
        /// </summary>
        Bitmap GetBitmap();

        /// <summary>
        /// Marks the content as changed, so the bitmap shows it.
        /// </summary>
        void Update();

        /// <summary>
        /// Waits for and takes exclusive access to the layer.
        /// </summary>
        void Lock();

        /// <summary>
        /// Releases the access taken by <see cref="Lock"/>.
        /// </summary>
        void Unlock();
    }
}
