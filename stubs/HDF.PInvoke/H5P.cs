// Stand-in binding of the HDF5 C library (replaces the HDF.PInvoke package): H5P, property list functions.
using System.Runtime.InteropServices;
using herr_t = System.Int32;
using hid_t = System.Int64;
using hsize_t = System.UInt64;

namespace HDF.PInvoke
{
    /// <summary>
    /// HDF5 property list functions and the property list classes the layer uses.
    /// </summary>
    public static class H5P
    {
        public const hid_t DEFAULT = 0;

        /// <summary>
        /// Dataset creation property list class (H5P_DATASET_CREATE).
        /// </summary>
        public static readonly hid_t DATASET_CREATE = H5.GetGlobalId("H5P_CLS_DATASET_CREATE_ID_g");

        /// <summary>
        /// File access property list class (H5P_FILE_ACCESS).
        /// </summary>
        public static readonly hid_t FILE_ACCESS = H5.GetGlobalId("H5P_CLS_FILE_ACCESS_ID_g");

        [DllImport(H5.DLLFileName, EntryPoint = "H5Pcreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t create(hid_t cls_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Pclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t close(hid_t plist_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Pset_chunk", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t set_chunk(hid_t plist_id, int ndims, hsize_t[] dim);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Pget_chunk", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_chunk(hid_t plist_id, int max_ndims, hsize_t[] dim);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Pset_deflate", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t set_deflate(hid_t plist_id, uint level);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Pset_shuffle", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t set_shuffle(hid_t plist_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Pset_fletcher32", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t set_fletcher32(hid_t plist_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Pset_fclose_degree", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t set_fclose_degree(hid_t fapl_id, H5F.close_degree_t degree);
    }
}
