// Stand-in binding of the HDF5 C library (replaces the HDF.PInvoke package): H5A, attribute functions.
using System;
using System.Runtime.InteropServices;
using herr_t = System.Int32;
using hid_t = System.Int64;
using htri_t = System.Int32;

namespace HDF.PInvoke
{
    /// <summary>
    /// HDF5 attribute functions.
    /// </summary>
    public static class H5A
    {
        /// <summary>
        /// The access and creation property-list IDs must always be passed here, as this stub gives
        /// them no default, unlike HDF.PInvoke, which defaults them to H5P.DEFAULT.
        /// </summary>
        [DllImport(H5.DLLFileName, EntryPoint = "H5Acreate2", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t create(hid_t loc_id, string attr_name, hid_t type_id, hid_t space_id, hid_t acpl_id, hid_t aapl_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Aopen", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t open(hid_t obj_id, string attr_name, hid_t aapl_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Aexists", CallingConvention = CallingConvention.Cdecl)]
        public static extern htri_t exists(hid_t obj_id, string attr_name);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Adelete", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t delete(hid_t loc_id, string name);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Awrite", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t write(hid_t attr_id, hid_t mem_type_id, IntPtr buf);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Aread", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t read(hid_t attr_id, hid_t mem_type_id, IntPtr buf);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Aget_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t get_type(hid_t attr_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Aget_space", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t get_space(hid_t attr_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Aclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t close(hid_t attr_id);
    }
}
