using System;
using System.Linq;
using System.Runtime.InteropServices;
using Branelor.Hdf5;
using Branelor.Hdf5.FileIO;
using HDF.PInvoke;

namespace Branelor.CMOS.FileIO
{
    /// <summary>
    /// Reads part of a dataset (the HDF5 layer reads whole datasets or chunks only), so that a
    /// segment of a long recording is read without reading all of it.
    /// </summary>
    internal static class Hdf5Frames
    {
        [ThreadStatic]
        private static bool errorsSilenced;

        /// <summary>
        /// Turns off HDF5's printing of its error stack for the calling thread (a thread-safe HDF5
        /// keeps this setting per thread); failures are reported as exceptions instead.
        /// </summary>
        public static void SilenceErrors()
        {
            if (!errorsSilenced)
            {
                H5E.set_auto(H5E.DEFAULT, IntPtr.Zero, IntPtr.Zero);
                errorsSilenced = true;
            }
        }

        /// <summary>
        /// Reads the block of an int32 dataset that starts at <paramref name="start"/> and spans
        /// <paramref name="count"/> elements per dimension, in row-major order.
        /// </summary>
        public static int[] ReadInt32(Hdf5Dataset dataset, ulong[] start, ulong[] count)
        {
            var data = new int[count.Aggregate(1UL, (a, b) => a * b)];
            if (data.Length == 0)
            {
                return data;
            }
            long fileSpace = H5Types.Check(H5D.get_space(dataset.Id), "H5Dget_space " + dataset.Name);
            long memorySpace = -1;
            var pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                H5Types.Check(H5S.select_hyperslab(fileSpace, H5S.seloper_t.SET, start, null, count, null), "H5Sselect_hyperslab " + dataset.Name);
                memorySpace = H5Types.Check(H5S.create_simple(count.Length, count, null), "H5Screate_simple");
                H5Types.Check(H5D.read(dataset.Id, H5T.NATIVE_INT32, memorySpace, fileSpace, H5P.DEFAULT, pin.AddrOfPinnedObject()), "H5Dread " + dataset.Name);
            }
            finally
            {
                pin.Free();
                if (memorySpace >= 0)
                {
                    H5S.close(memorySpace);
                }
                H5S.close(fileSpace);
            }
            return data;
        }
    }
}
