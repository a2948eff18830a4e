// Stand-in binding of the HDF5 C library (replaces the HDF.PInvoke package): library name, library
// initialisation and access to the library's global constants.
using System;
using System.Runtime.InteropServices;
using herr_t = System.Int32;
using hid_t = System.Int64;

namespace HDF.PInvoke
{
    /// <summary>
    /// General library functions (H5open, H5free_memory) and the lookup of HDF5's global ID variables.
    /// </summary>
    public static class H5
    {
        /// <summary>
        /// Name of Debian's serial HDF5 library; Mono resolves it to libhdf5_serial.so.
        /// </summary>
        public const string DLLFileName = "hdf5_serial";

        /// <summary>
        /// H5_index_t values.
        /// </summary>
        public enum index_t
        {
            NAME = 0,
            CRT_ORDER = 1
        }

        /// <summary>
        /// H5_iter_order_t values.
        /// </summary>
        public enum iter_order_t
        {
            INC = 0,
            DEC = 1,
            NATIVE = 2
        }

        private static readonly string[] nativeNames = { "libhdf5_serial.so", "libhdf5_serial.so.103", "libhdf5.so" };
        private static IntPtr libraryHandle = IntPtr.Zero;

        [DllImport(DLLFileName, EntryPoint = "H5open", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t open();

        [DllImport(DLLFileName, EntryPoint = "H5free_memory", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t free_memory(IntPtr mem);

        [DllImport("libdl.so.2", EntryPoint = "dlopen")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2", EntryPoint = "dlsym")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        /// <summary>
        /// Reads one of the library's global hid_t variables (e.g. "H5T_NATIVE_INT32_g"). These are only
        /// valid once H5open has run, which this call does first.
        /// </summary>
        public static hid_t GetGlobalId(string symbol)
        {
            open();
            if (libraryHandle == IntPtr.Zero)
            {
                foreach (var name in nativeNames)
                {
                    libraryHandle = dlopen(name, 1 /* RTLD_LAZY */);
                    if (libraryHandle != IntPtr.Zero)
                    {
                        break;
                    }
                }
                if (libraryHandle == IntPtr.Zero)
                {
                    throw new DllNotFoundException("HDF5 library not found (" + string.Join(", ", nativeNames) + ")");
                }
            }
            IntPtr address = dlsym(libraryHandle, symbol);
            if (address == IntPtr.Zero)
            {
                throw new EntryPointNotFoundException(symbol);
            }
            return Marshal.ReadInt64(address);
        }
    }
}
