// Stand-in binding of the HDF5 C library (replaces the HDF.PInvoke package): H5T, datatype functions.
using System;
using System.Runtime.InteropServices;
using herr_t = System.Int32;
using hid_t = System.Int64;
using htri_t = System.Int32;

namespace HDF.PInvoke
{
    /// <summary>
    /// HDF5 datatype functions and the predefined types the layer uses.
    /// </summary>
    public static class H5T
    {
        /// <summary>
        /// Size value of a variable-length string type (H5T_VARIABLE).
        /// </summary>
        public static readonly IntPtr VARIABLE = new IntPtr(-1);

        /// <summary>
        /// Only these native types and C_S1 are declared in this stub, while the library's H5T also
        /// exposes its standard, IEEE and further native predefined types.
        /// </summary>
        public static readonly hid_t NATIVE_INT8 = H5.GetGlobalId("H5T_NATIVE_INT8_g");
        public static readonly hid_t NATIVE_UINT8 = H5.GetGlobalId("H5T_NATIVE_UINT8_g");
        public static readonly hid_t NATIVE_INT16 = H5.GetGlobalId("H5T_NATIVE_INT16_g");
        public static readonly hid_t NATIVE_UINT16 = H5.GetGlobalId("H5T_NATIVE_UINT16_g");
        public static readonly hid_t NATIVE_INT32 = H5.GetGlobalId("H5T_NATIVE_INT32_g");
        public static readonly hid_t NATIVE_UINT32 = H5.GetGlobalId("H5T_NATIVE_UINT32_g");
        public static readonly hid_t NATIVE_INT64 = H5.GetGlobalId("H5T_NATIVE_INT64_g");
        public static readonly hid_t NATIVE_UINT64 = H5.GetGlobalId("H5T_NATIVE_UINT64_g");
        public static readonly hid_t NATIVE_FLOAT = H5.GetGlobalId("H5T_NATIVE_FLOAT_g");
        public static readonly hid_t NATIVE_DOUBLE = H5.GetGlobalId("H5T_NATIVE_DOUBLE_g");
        public static readonly hid_t C_S1 = H5.GetGlobalId("H5T_C_S1_g");

        /// <summary>
        /// H5T_class_t values.
        /// </summary>
        public enum class_t
        {
            /// <summary>
            /// The library's H5T_class_t also ends with NCLASSES (11), which this stub leaves out.
            /// </summary>
            NO_CLASS = -1,
            INTEGER = 0,
            FLOAT = 1,
            TIME = 2,
            STRING = 3,
            BITFIELD = 4,
            OPAQUE = 5,
            COMPOUND = 6,
            REFERENCE = 7,
            ENUM = 8,
            VLEN = 9,
            ARRAY = 10
        }

        /// <summary>
        /// H5T_sign_t values.
        /// </summary>
        public enum sign_t
        {
            /// <summary>
            /// The library's H5T_sign_t also has NSGN (2), which this stub leaves out.
            /// </summary>
            SGN_ERROR = -1,
            SGN_NONE = 0,
            SGN_2 = 1
        }

        [DllImport(H5.DLLFileName, EntryPoint = "H5Tcreate", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t create(class_t type, IntPtr size);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Tcopy", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t copy(hid_t type_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Tinsert", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t insert(hid_t parent_id, string name, IntPtr offset, hid_t member_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Tset_size", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t set_size(hid_t type_id, IntPtr size);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Tget_size", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr get_size(hid_t type_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Tget_class", CallingConvention = CallingConvention.Cdecl)]
        public static extern class_t get_class(hid_t type_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Tget_sign", CallingConvention = CallingConvention.Cdecl)]
        public static extern sign_t get_sign(hid_t type_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Tis_variable_str", CallingConvention = CallingConvention.Cdecl)]
        public static extern htri_t is_variable_str(hid_t type_id);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Tget_nmembers", CallingConvention = CallingConvention.Cdecl)]
        public static extern int get_nmembers(hid_t type_id);

        /// <summary>
        /// Returns a name the library allocated; free it with H5.free_memory.
        /// </summary>
        [DllImport(H5.DLLFileName, EntryPoint = "H5Tget_member_name", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr get_member_name(hid_t type_id, uint membno);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Tget_member_offset", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr get_member_offset(hid_t type_id, uint membno);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Tget_member_type", CallingConvention = CallingConvention.Cdecl)]
        public static extern hid_t get_member_type(hid_t type_id, uint membno);

        [DllImport(H5.DLLFileName, EntryPoint = "H5Tclose", CallingConvention = CallingConvention.Cdecl)]
        public static extern herr_t close(hid_t type_id);
    }
}
