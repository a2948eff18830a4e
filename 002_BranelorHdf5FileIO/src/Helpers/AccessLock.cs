using System.Threading;

namespace Branelor.Hdf5.FileIO.Helpers
{
    /// <summary>
    /// A process-wide lock around HDF5 file changes that must not overlap (for example writing a link
    /// into a file while it is scanned). Lock and Release may be called from different threads.
    /// </summary>
    public static class AccessLock
    {
        private static readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Waits until the lock is free and takes it.
        /// </summary>
        public static void Lock()
        {
            semaphore.Wait();
        }

        /// <summary>
        /// Releases the lock.
        /// </summary>
        public static void Release()
        {
            semaphore.Release();
        }
    }
}
