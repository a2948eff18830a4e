// Stand-in binding of the HDF5 C library (replaces the HDF.PInvoke package): H5S, dataspace functions.
using System.Runtime.InteropServices;
using herr_t = System.Int32;
using hid_t = System.Int64;
using hsize_t = System.UInt64;

namespace HDF.PInvoke
{
    /// <summary>
    /// HDF5 dataspace functions.
    /// </summary>
    public static class H5S
    {
        public const hid_t ALL = 0;
        public const hsize_t UNLIMITED = ulong.MaxValue;

        /// <summary>
        /// H5S_class_t values.
        /// </summary>
        public enum class_t
        {
            NO_CLASS = -1,
            SCALAR = 0,
            SIMPLE = 1,
            NULL = 2
        }

        /// <summary>
        /// H5S_seloper_t values.
        /// </summary>
        public enum seloper_t
        {
            /// <summary>
            /// Only SET and OR are declared in this stub, while the library's H5S_seloper_t also
            /// has NOOP (-1) and AND, XOR, NOTB, NOTA, APPEND, PREPEND and INVALID.
            /// </summary>
            SET = 0,
            OR = 1
        }

        [DllImport(H5.DLLFileName, EntryPoint = "H5Screate", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t create(class_t type);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Screate_simple", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t create_simple(int rank, hsize_t[] dims, hsize_t[] maxdims);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Sget_simple_extent_ndims", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_simple_extent_ndims(hid_t space_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Sget_simple_extent_dims", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_simple_extent_dims(hid_t space_id, hsize_t[] dims, hsize_t[] maxdims);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Sget_simple_extent_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern class_t get_simple_extent_type(hid_t space_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Sselect_hyperslab", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t select_hyperslab(hid_t space_id, seloper_t op, hsize_t[] start, hsize_t[] stride, hsize_t[] count, hsize_t[] block);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Sclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t close(hid_t space_id);
    }
}
