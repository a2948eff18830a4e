// Stand-in binding of the HDF5 C library (replaces the HDF.PInvoke package): H5G, group functions.
using System.Runtime.InteropServices;
using herr_t = System.Int32;
using hid_t = System.Int64;
using hsize_t = System.UInt64;

namespace HDF.PInvoke
{
    /// <summary>
    /// HDF5 group functions.
    /// </summary>
    public static class H5G
    {
        /// <summary>
        /// H5G_info_t: storage type, number of links, max creation order, mounted flag.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct info_t
        {
            public int storage_type;
            public hsize_t nlinks;
            public long max_corder;
            public byte mounted;
        }

        [DllImport(H5.DLLFileName, EntryPoint = "H5Gcreate2", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t create(hid_t loc_id, string name, hid_t lcpl_id, hid_t gcpl_id, hid_t gapl_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Gopen2", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t open(hid_t loc_id, string name, hid_t gapl_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Gget_info", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t get_info(hid_t loc_id, ref info_t ginfo);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Gclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t close(hid_t group_id);
    }
}
