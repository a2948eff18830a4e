using System;
using System.Linq;
using System.Runtime.InteropServices;
using Branelor.Hdf5;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// One attribute read from a group or dataset.
    /// </summary>
    public class Hdf5Attribute
    {
        /// <summary>
        /// Gets the attribute name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the value, boxed as the CLR type of the stored type: int32 as int, int64 as long,
        /// uint32 as uint, uint64 as ulong, floats as double, strings as string; a non-scalar attribute
        /// gives an array of that element type with the stored rank.
        /// </summary>
        public object Value { get; }

        /// <summary>
        /// Initializes an attribute.
        /// </summary>
        public Hdf5Attribute(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return Name + " = " + Value;
        }
    }

    /// <summary>
    /// The attributes of a group or dataset, read and written directly in the file.
    /// </summary>
    public class Hdf5Attributes
    {
        private readonly Hdf5Object owner;

        internal Hdf5Attributes(Hdf5Object owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Tells whether the attribute exists.
        /// </summary>
        public bool Contains(string name)
        {
            return H5A.exists(owner.Id, name) > 0;
        }

        /// <summary>
        /// Tells whether the attribute exists (same as <see cref="Contains"/>).
        /// </summary>
        public bool Exists(string name)
        {
            return Contains(name);
        }

        /// <summary>
        /// Reads an attribute; throws <see cref="System.Collections.Generic.KeyNotFoundException"/> if it is missing.
        /// </summary>
        public Hdf5Attribute this[string name]
        {
            get
            {
                if (!Contains(name))
                {
                    throw new System.Collections.Generic.KeyNotFoundException("Attribute not found: " + name);
                }
                return new Hdf5Attribute(name, Read(name));
            }
        }

        /// <summary>
        /// Writes an attribute, replacing one of the same name. The value is an int, uint, long, ulong,
        /// double or string (stored as a variable-length string), or an array of one of the numeric types.
        /// </summary>
        public void Add(string name, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            if (Contains(name))
            {
                H5Types.Check(H5A.delete(owner.Id, name), "H5Adelete " + name);
            }

            var array = value as Array;
            Type elementType = array != null ? array.GetType().GetElementType() : value.GetType();
            long type = H5Types.Create(elementType);
            long space;
            if (array != null)
            {
                var dims = new ulong[array.Rank];
                for (int i = 0; i < dims.Length; i++)
                {
                    dims[i] = (ulong)array.GetLength(i);
                }
                space = H5S.create_simple(dims.Length, dims, null);
            }
            else
            {
                space = H5S.create(H5S.class_t.SCALAR);
            }

            long attr = -1;
            IntPtr text = IntPtr.Zero;
            var pin = new GCHandle();
            try
            {
                attr = H5Types.Check(H5A.create(owner.Id, name, type, space, H5P.DEFAULT, H5P.DEFAULT), "H5Acreate " + name);
                if (value is string s)
                {
                    // A variable-length string is written as a pointer to the zero-terminated text.
                    text = Marshal.StringToHGlobalAnsi(s);
                    pin = GCHandle.Alloc(new[] { text }, GCHandleType.Pinned);
                }
                else
                {
                    pin = GCHandle.Alloc(array ?? ToSingleArray(value), GCHandleType.Pinned);
                }
                H5Types.Check(H5A.write(attr, type, pin.AddrOfPinnedObject()), "H5Awrite " + name);
            }
            finally
            {
                if (pin.IsAllocated) pin.Free();
                if (text != IntPtr.Zero) Marshal.FreeHGlobal(text);
                if (attr >= 0) H5A.close(attr);
                H5S.close(space);
                H5T.close(type);
            }
        }

        private static Array ToSingleArray(object value)
        {
            var result = Array.CreateInstance(value.GetType(), 1);
            result.SetValue(value, 0);
            return result;
        }

        private object Read(string name)
        {
            long attr = H5Types.Check(H5A.open(owner.Id, name, H5P.DEFAULT), "H5Aopen " + name);
            long fileType = H5A.get_type(attr);
            long space = H5A.get_space(attr);
            try
            {
                Type clrType = H5Types.GetClrType(fileType);
                if (clrType == null)
                {
                    throw new NotSupportedException("Attribute " + name + " has an unsupported type");
                }
                bool scalar = H5S.get_simple_extent_type(space) == H5S.class_t.SCALAR;
                var dims = new ulong[Math.Max(0, H5S.get_simple_extent_ndims(space))];
                H5S.get_simple_extent_dims(space, dims, null);

                if (clrType == typeof(string))
                {
                    return ReadString(attr);
                }

                long memType = H5Types.Create(clrType);
                int[] lengths = scalar ? new[] { 1 } : dims.Select(d => (int)d).ToArray();
                var values = Array.CreateInstance(clrType, lengths);
                var pin = GCHandle.Alloc(values, GCHandleType.Pinned);
                try
                {
                    H5Types.Check(H5A.read(attr, memType, pin.AddrOfPinnedObject()), "H5Aread " + name);
                }
                finally
                {
                    pin.Free();
                    H5T.close(memType);
                }
                return scalar ? values.GetValue(0) : values;
            }
            finally
            {
                H5S.close(space);
                H5T.close(fileType);
                H5A.close(attr);
            }
        }

        private static string ReadString(long attr)
        {
            // The layer writes variable-length strings only: the read gives a pointer to text that
            // the library allocated.
            long memType = H5Types.CreateVariableString();
            var pointer = new IntPtr[1];
            var pin = GCHandle.Alloc(pointer, GCHandleType.Pinned);
            try
            {
                H5Types.Check(H5A.read(attr, memType, pin.AddrOfPinnedObject()), "H5Aread");
                string result = Marshal.PtrToStringAnsi(pointer[0]);
                H5.free_memory(pointer[0]);
                return result;
            }
            finally
            {
                pin.Free();
                H5T.close(memType);
            }
        }
    }
}
