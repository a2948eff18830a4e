// Stand-in binding of the HDF5 C library (replaces the HDF.PInvoke package): H5O and H5I, object functions.
using System.Runtime.InteropServices;
using herr_t = System.Int32;
using hid_t = System.Int64;

namespace HDF.PInvoke
{
    /// <summary>
    /// HDF5 object functions.
    /// </summary>
    public static class H5O
    {
        [DllImport(H5.DLLFileName, EntryPoint = "H5Oopen", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t open(hid_t loc_id, string name, hid_t lapl_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Oclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t close(hid_t object_id);
    }

    /// <summary>
    /// HDF5 identifier functions.
    /// </summary>
    public static class H5I
    {
        /// <summary>
        /// H5I_type_t values.
        /// </summary>
        public enum type_t
        {
            BADID = -1,
            FILE = 1,
            GROUP = 2,
            DATATYPE = 3,
            DATASPACE = 4,
            DATASET = 5,
            ATTR = 6
        }

        [DllImport(H5.DLLFileName, EntryPoint = "H5Iget_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern type_t get_type(hid_t id);
    }

    /// <summary>
    /// HDF5 error stack functions.
    /// </summary>
    public static class H5E
    {
        public const hid_t DEFAULT = 0;

        /// <summary>
        /// Sets (or, with a null function, turns off) the automatic printing of the error stack.
        /// </summary>
        [DllImport(H5.DLLFileName, EntryPoint = "H5Eset_auto2", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t set_auto(hid_t estack_id, System.IntPtr func, System.IntPtr client_data);
    }
}
