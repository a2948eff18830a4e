// Stand-in binding of the HDF5 C library (replaces the HDF.PInvoke package): H5F, file functions.
using System.Runtime.InteropServices;
using herr_t = System.Int32;
using hid_t = System.Int64;

namespace HDF.PInvoke
{
    /// <summary>
    /// HDF5 file functions.
    /// </summary>
    public static class H5F
    {
        public const uint ACC_RDONLY = 0x0000u;
        public const uint ACC_RDWR = 0x0001u;
        public const uint ACC_TRUNC = 0x0002u;
        public const uint ACC_EXCL = 0x0004u;
        public const uint OBJ_DATASET = 0x0002u;
        public const uint OBJ_GROUP = 0x0004u;
        public const uint OBJ_DATATYPE = 0x0008u;
        public const uint OBJ_LOCAL = 0x0020u;

        /// <summary>
        /// H5F_close_degree_t values.
        /// </summary>
        public enum close_degree_t
        {
            DEFAULT = 0,
            WEAK = 1,
            SEMI = 2,
            STRONG = 3
        }

        /// <summary>
        /// Both property lists must be passed here, as this stub gives them no default, unlike
        /// HDF.PInvoke, which defaults them to H5P.DEFAULT.
        /// </summary>
        [DllImport(H5.DLLFileName, EntryPoint = "H5Fcreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t create(string filename, uint flags, hid_t create_plist, hid_t access_plist);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Fopen", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t open(string filename, uint flags, hid_t plist);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Fclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t close(hid_t file_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Fget_obj_count", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr get_obj_count(hid_t file_id, uint types);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Fget_obj_ids", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr get_obj_ids(hid_t file_id, uint types, System.IntPtr max_objs, hid_t[] obj_id_list);
    }
}
