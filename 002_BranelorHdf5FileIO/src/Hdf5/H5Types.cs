using System;
using System.Collections.Generic;
using Branelor.DataStream;
using HDF.PInvoke;

namespace Branelor.Hdf5
{
    /// <summary>
    /// Maps <see cref="enRawDataType"/> and CLR types to HDF5 datatypes and checks the return values of
    /// HDF5 calls. Every type ID it returns is a copy the caller closes with H5T.close.
    /// </summary>
    public static class H5Types
    {
        static H5Types()
        {
            // The layer reports failures as exceptions, so HDF5's own error printing is turned off.
            H5E.set_auto(H5E.DEFAULT, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// Creates the HDF5 type of one value of a raw data type; String is a variable-length C string
        /// (an 8-byte char* in memory).
        /// </summary>
        public static long Create(enRawDataType type)
        {
            switch (type)
            {
                case enRawDataType.String: return CreateVariableString();
                case enRawDataType.Double: return H5T.copy(H5T.NATIVE_DOUBLE);
                case enRawDataType.Int32: return H5T.copy(H5T.NATIVE_INT32);
                case enRawDataType.UInt32: return H5T.copy(H5T.NATIVE_UINT32);
                case enRawDataType.UInt64: return H5T.copy(H5T.NATIVE_UINT64);
                case enRawDataType.Int64:
                case enRawDataType.TimeStamp: return H5T.copy(H5T.NATIVE_INT64);
                default: throw new ArgumentOutOfRangeException(nameof(type), type, "Unknown raw data type");
            }
        }

        /// <summary>
        /// Creates a packed compound type whose members follow each other without padding, in list order.
        /// </summary>
        public static long Create(List<Tuple<string, enRawDataType>> members)
        {
            int size = 0;
            foreach (var member in members)
            {
                size += member.Item2.GetSize();
            }
            long compound = Check(H5T.create(H5T.class_t.COMPOUND, new IntPtr(size)), "H5Tcreate");
            int offset = 0;
            foreach (var member in members)
            {
                long memberType = Create(member.Item2);
                Check(H5T.insert(compound, member.Item1, new IntPtr(offset), memberType), "H5Tinsert " + member.Item1);
                H5T.close(memberType);
                offset += member.Item2.GetSize();
            }
            return compound;
        }

        /// <summary>
        /// Creates a variable-length C string type.
        /// </summary>
        public static long CreateVariableString()
        {
            long type = H5T.copy(H5T.C_S1);
            Check(H5T.set_size(type, H5T.VARIABLE), "H5Tset_size");
            return type;
        }

        /// <summary>
        /// Creates the HDF5 type of a CLR element type: int, uint, long, ulong, double or string.
        /// </summary>
        public static long Create(Type clrType)
        {
            if (clrType == typeof(int)) return Create(enRawDataType.Int32);
            if (clrType == typeof(uint)) return Create(enRawDataType.UInt32);
            if (clrType == typeof(long)) return Create(enRawDataType.Int64);
            if (clrType == typeof(ulong)) return Create(enRawDataType.UInt64);
            if (clrType == typeof(double)) return Create(enRawDataType.Double);
            if (clrType == typeof(string)) return Create(enRawDataType.String);
            throw new ArgumentOutOfRangeException(nameof(clrType), clrType, "Unsupported HDF5 value type");
        }

        /// <summary>
        /// Gets the CLR type that holds a value of a stored HDF5 numeric type (integers by size and
        /// sign, floats as double), or null for other classes.
        /// </summary>
        public static Type GetClrType(long typeId)
        {
            int size = H5T.get_size(typeId).ToInt32();
            switch (H5T.get_class(typeId))
            {
                case H5T.class_t.INTEGER:
                    bool unsigned = H5T.get_sign(typeId) == H5T.sign_t.SGN_NONE;
                    if (size == 8) return unsigned ? typeof(ulong) : typeof(long);
                    return unsigned ? typeof(uint) : typeof(int);
                case H5T.class_t.FLOAT:
                    return typeof(double);
                case H5T.class_t.STRING:
                    return typeof(string);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Throws an <see cref="InvalidOperationException"/> naming the call when an HDF5 call failed
        /// (negative result); returns the result otherwise.
        /// </summary>
        public static long Check(long result, string call)
        {
            if (result < 0)
            {
                throw new InvalidOperationException("HDF5 call failed: " + call);
            }
            return result;
        }
    }
}
