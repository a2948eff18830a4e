// Stand-in binding of the HDF5 C library (replaces the HDF.PInvoke package): H5D, dataset functions.
using System;
using System.Runtime.InteropServices;
using herr_t = System.Int32;
using hid_t = System.Int64;
using hsize_t = System.UInt64;

namespace HDF.PInvoke
{
    /// <summary>
    /// HDF5 dataset functions.
    /// </summary>
    public static class H5D
    {
        /// <summary>
        /// Every property-list ID (link, creation, access) must be passed here, as this stub
        /// declares no defaults for them, unlike HDF.PInvoke, where each defaults to H5P.DEFAULT.
        /// </summary>
        [DllImport(H5.DLLFileName, EntryPoint = "H5Dcreate2", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t create(hid_t loc_id, string name, hid_t type_id, hid_t space_id, hid_t lcpl_id, hid_t dcpl_id, hid_t dapl_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Dopen2", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t open(hid_t loc_id, string name, hid_t dapl_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Dwrite", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t write(hid_t dset_id, hid_t mem_type_id, hid_t mem_space_id, hid_t file_space_id, hid_t plist_id, IntPtr buf);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Dread", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t read(hid_t dset_id, hid_t mem_type_id, hid_t mem_space_id, hid_t file_space_id, hid_t plist_id, IntPtr buf);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Dget_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t get_type(hid_t dset_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Dget_space", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t get_space(hid_t dset_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Dget_create_plist", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t get_create_plist(hid_t dset_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Dset_extent", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t set_extent(hid_t dset_id, hsize_t[] size);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Dvlen_reclaim", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t vlen_reclaim(hid_t type_id, hid_t space_id, hid_t plist_id, IntPtr buf);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Dclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t close(hid_t dset_id);
    }
}
