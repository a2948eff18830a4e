// Stand-in binding of the HDF5 C library (replaces the HDF.PInvoke package): H5L, link functions.
using System;
using System.Runtime.InteropServices;
using herr_t = System.Int32;
using hid_t = System.Int64;
using hsize_t = System.UInt64;
using htri_t = System.Int32;

namespace HDF.PInvoke
{
    /// <summary>
    /// HDF5 link functions.
    /// </summary>
    public static class H5L
    {
        /// <summary>
        /// H5L_type_t values.
        /// </summary>
        public enum type_t
        {
            ERROR = -1,
            HARD = 0,
            SOFT = 1,
            EXTERNAL = 64
        }

        /// <summary>
        /// H5L_info_t (HDF5 1.10 layout): link type, creation order, character set and address or value size.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 32)]
        public struct info_t
        {
            [FieldOffset(0)] public type_t type;
            [FieldOffset(4)] public byte corder_valid;
            [FieldOffset(8)] public long corder;
            [FieldOffset(16)] public int cset;
            [FieldOffset(24)] public ulong address;
            [FieldOffset(24)] public UIntPtr val_size;
        }

        /// <summary>
        /// The link access list must be passed here, as this stub gives it no default, unlike
        /// HDF.PInvoke, which defaults it to H5P.DEFAULT; the same holds for delete and get_info
        /// below.
        /// </summary>
        [DllImport(H5.DLLFileName, EntryPoint = "H5Lexists", CallingConvention = CallingConvention.Cdecl)]
        public static extern htri_t exists(hid_t loc_id, string name, hid_t lapl_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Ldelete", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t delete(hid_t loc_id, string name, hid_t lapl_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Lget_info", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t get_info(hid_t loc_id, string name, ref info_t linfo, hid_t lapl_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Lget_name_by_idx", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr get_name_by_idx(hid_t loc_id, string group_name, H5.index_t idx_type, H5.iter_order_t order, hsize_t n, byte[] name, IntPtr size, hid_t lapl_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Lcreate_external", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t create_external(string file_name, string obj_name, hid_t link_loc_id, string link_name, hid_t lcpl_id, hid_t lapl_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Lget_val", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t get_val(hid_t loc_id, string name, IntPtr buf, IntPtr size, hid_t lapl_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Lunpack_elink_val", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t unpack_elink_val(IntPtr ext_linkval, IntPtr link_size, ref uint flags, ref IntPtr filename, ref IntPtr obj_path);
    }
}
