using System.Drawing;
using System.Threading;

namespace Branelor.CMOS.SpikeSorter.BitmapLayerStack
{
    /// <summary>
    /// Class representing a layer for organizing bitmaps
    /// </summary>
    internal class BitmapLayer : IBitmapLayer
    {
        /// <summary>
        /// Bitmap which is incorporated into the StackedBitmap class
        /// </summary>
        private Bitmap bitmap;

        /// <summary>
        /// The semaphore
        /// </summary>
        private AutoResetEvent accessLock = new AutoResetEvent(true);

        /// <summary>
        /// Is Layer Disposed
        /// </summary>
        public bool IsDisposed { get; private set; }

        public int Width => bitmap.Width;
    
        public int Height => bitmap.Height;
    
        public float Opacity { get; set; }
        
        public bool Visible { get; set; }

        public Color BackColor { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="bm">The Bitmap</param>
        public BitmapLayer(Bitmap bm)
        {
            bitmap = bm;

            Visible = true;
            Opacity = 1f;
            IsDisposed = false;
        }

        /// <summary>
        /// Sets the bitmap of the BitmapLayer. Current bitmap is disposed
        /// before
        /// </summary>
        /// <param name="bm">The new Bitmap</param>
        public void SetBitmap(Bitmap bm)
        {
            Lock();
            try
            {
                // Disposal happens under the lock so a concurrent draw never uses a disposed
                // bitmap.
                bitmap?.Dispose();
                bitmap = bm;
            }
            finally
            {
                Unlock();
            }
        }

        /// <summary>
        /// Returns the bitmap of the BitmapLayer
        /// </summary>
        /// <returns>The Bitmap</returns>
        public Bitmap GetBitmap()
        {
            // The bitmap is returned without locking; callers must hold Lock while using it.
            return bitmap;
        }

        public void Update()
        {
        }

        /// <summary>
        /// Lock the layer for modification of the underlying Bitmap
        /// </summary>
        public void Lock()
        {
            accessLock.WaitOne();
        }

        /// <summary>
        /// Unlock the layer for modification on another thread
        /// </summary>
        public void Unlock()
        {
            accessLock.Set();
        }

        /// <summary>
        /// Dispose the BitmapLayer
        /// Do not use this objekt after f-call
        /// </summary>
        public void Dispose()
        {
            // Taken like in SetBitmap, so a concurrent draw never uses the freed bitmap.
            Lock();
            IsDisposed = true;
            bitmap?.Dispose();
            // Released, not disposed: a thread already waiting in Lock would wait forever.
            Unlock();
        }
    }
}
