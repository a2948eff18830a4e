using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Branelor.Hdf5;
using HDF.PInvoke;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// An open HDF5 group or dataset: its handle, link name and attributes.
    /// </summary>
    public abstract class Hdf5Object
    {
        /// <summary>
        /// Gets the HDF5 handle (hid_t).
        /// </summary>
        public long Id { get; protected set; }

        /// <summary>
        /// Gets the link name the object was opened or created under.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets the attributes of the object.
        /// </summary>
        public Hdf5Attributes Attributes { get; }

        /// <summary>
        /// Initializes the object for a handle and name.
        /// </summary>
        protected Hdf5Object(long id, string name)
        {
            Id = id;
            Name = name;
            Attributes = new Hdf5Attributes(this);
        }

        /// <summary>
        /// Closes the handle; closing the file closes every object still open.
        /// </summary>
        public abstract void Close();

        /// <summary>
        /// The file's list of objects that lie in other files, reached through external links, and of
        /// datasets that hold a data type; the file closes them when it closes, so that they do not
        /// keep those files open nor leave their types open.
        /// </summary>
        internal List<Hdf5Object> LinkedObjects { get; set; }

        /// <summary>
        /// Gets whether the object was reached through a soft or external link.
        /// </summary>
        internal bool IsLinked { get; private set; }

        /// <summary>
        /// Hands the file's list on to a child and records the child if it lies behind a link.
        /// </summary>
        internal T Adopt<T>(T child, bool throughLink) where T : Hdf5Object
        {
            child.LinkedObjects = LinkedObjects;
            child.IsLinked = IsLinked || throughLink;
            if (child.IsLinked)
            {
                LinkedObjects?.Add(child);
            }
            return child;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// An HDF5 group with its datasets and sub groups.
    /// </summary>
    public class Hdf5Group : Hdf5Object
    {
        /// <summary>
        /// Gets the datasets of the group.
        /// </summary>
        public Hdf5Datasets Datasets { get; }

        /// <summary>
        /// Gets the sub groups of the group.
        /// </summary>
        public Hdf5Groups Groups { get; }

        /// <summary>
        /// Initializes a group for an open group handle.
        /// </summary>
        internal Hdf5Group(long id, string name) : base(id, name)
        {
            Datasets = new Hdf5Datasets(this);
            Groups = new Hdf5Groups(this);
        }

        /// <summary>
        /// Gets the file an external link of this group points to, or null if the link does not
        /// exist or is no external link.
        /// </summary>
        public string GetExternalLinkTarget(string linkName)
        {
            var info = new H5L.info_t();
            if (H5L.exists(Id, linkName, H5P.DEFAULT) <= 0 || H5L.get_info(Id, linkName, ref info, H5P.DEFAULT) < 0 || info.type != H5L.type_t.EXTERNAL)
            {
                return null;
            }
            var size = info.val_size;
            IntPtr buffer = Marshal.AllocHGlobal((int)size.ToUInt64());
            try
            {
                H5Types.Check(H5L.get_val(Id, linkName, buffer, new IntPtr((long)size.ToUInt64()), H5P.DEFAULT), "H5Lget_val " + linkName);
                uint flags = 0;
                IntPtr file = IntPtr.Zero, path = IntPtr.Zero;
                H5Types.Check(H5L.unpack_elink_val(buffer, new IntPtr((long)size.ToUInt64()), ref flags, ref file, ref path), "H5Lunpack_elink_val");
                return Marshal.PtrToStringAnsi(file);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <inheritdoc/>
        public override void Close()
        {
            if (Id > 0)
            {
                H5G.close(Id);
                Id = -1;
            }
        }

        /// <summary>
        /// Lists the names of the hard links of the group in name order; external and soft links are
        /// left out, so listing never opens another file.
        /// </summary>
        internal List<string> GetHardLinkNames()
        {
            var result = new List<string>();
            var info = new H5G.info_t();
            H5Types.Check(H5G.get_info(Id, ref info), "H5Gget_info " + Name);
            for (ulong i = 0; i < info.nlinks; i++)
            {
                long size = H5L.get_name_by_idx(Id, ".", H5.index_t.NAME, H5.iter_order_t.INC, i, null, IntPtr.Zero, H5P.DEFAULT).ToInt64();
                var bytes = new byte[size + 1];
                H5L.get_name_by_idx(Id, ".", H5.index_t.NAME, H5.iter_order_t.INC, i, bytes, new IntPtr(bytes.Length), H5P.DEFAULT);
                string name = System.Text.Encoding.UTF8.GetString(bytes, 0, (int)size);
                var linkInfo = new H5L.info_t();
                if (H5L.get_info(Id, name, ref linkInfo, H5P.DEFAULT) >= 0 && linkInfo.type == H5L.type_t.HARD)
                {
                    result.Add(name);
                }
            }
            return result;
        }

        /// <summary>
        /// Opens a child (following links) and returns it as a group or dataset, or null if it is
        /// missing, cannot be opened or is of another kind.
        /// </summary>
        internal Hdf5Object OpenChild(string name)
        {
            if (H5L.exists(Id, name, H5P.DEFAULT) <= 0)
            {
                return null;
            }
            var link = new H5L.info_t();
            H5L.get_info(Id, name, ref link, H5P.DEFAULT);
            long id = H5O.open(Id, name, H5P.DEFAULT);
            if (id < 0)
            {
                return null;
            }
            switch (H5I.get_type(id))
            {
                case H5I.type_t.GROUP: return Adopt(new Hdf5Group(id, name), link.type != H5L.type_t.HARD);
                case H5I.type_t.DATASET: return Adopt(new Hdf5Dataset(id, name), link.type != H5L.type_t.HARD);
                default:
                    H5O.close(id);
                    return null;
            }
        }

        /// <summary>
        /// Opens the children of one kind, in name order.
        /// </summary>
        internal IEnumerable<T> OpenChildren<T>() where T : Hdf5Object
        {
            foreach (var name in GetHardLinkNames())
            {
                var child = OpenChild(name);
                if (child is T wanted)
                {
                    yield return wanted;
                }
                else
                {
                    child?.Close();
                }
            }
        }
    }

    /// <summary>
    /// The sub groups of a group.
    /// </summary>
    public class Hdf5Groups : IEnumerable<Hdf5Group>
    {
        private readonly Hdf5Group parent;

        internal Hdf5Groups(Hdf5Group parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Tells whether a link of this name exists in the group.
        /// </summary>
        public bool Contains(string name)
        {
            return H5L.exists(parent.Id, name, H5P.DEFAULT) > 0;
        }

        /// <summary>
        /// Opens a sub group by name, following soft and external links; null if there is no such group.
        /// </summary>
        public Hdf5Group this[string name]
        {
            get
            {
                var child = parent.OpenChild(name);
                if (child is Hdf5Group group)
                {
                    return group;
                }
                child?.Close();
                return null;
            }
        }

        /// <summary>
        /// Creates a sub group.
        /// </summary>
        public Hdf5Group Add(string name)
        {
            long id = H5Types.Check(H5G.create(parent.Id, name, H5P.DEFAULT, H5P.DEFAULT, H5P.DEFAULT), "H5Gcreate " + name);
            return parent.Adopt(new Hdf5Group(id, name), false);
        }

        /// <summary>
        /// Opens the sub groups one after the other, in name order.
        /// </summary>
        public IEnumerator<Hdf5Group> GetEnumerator()
        {
            return parent.OpenChildren<Hdf5Group>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The datasets of a group.
    /// </summary>
    public class Hdf5Datasets : IEnumerable<Hdf5Dataset>
    {
        private readonly Hdf5Group parent;

        internal Hdf5Datasets(Hdf5Group parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// Opens a dataset by name; null if there is no such dataset.
        /// </summary>
        public Hdf5Dataset this[string name]
        {
            get
            {
                var child = parent.OpenChild(name);
                if (child is Hdf5Dataset dataset)
                {
                    return dataset;
                }
                child?.Close();
                return null;
            }
        }

        /// <summary>
        /// Prepares a new dataset of this name; it is created in the file by
        /// <see cref="Hdf5Dataset.Initialize"/>.
        /// </summary>
        public Hdf5Dataset Add(string name)
        {
            return parent.Adopt(new Hdf5Dataset(parent, name), false);
        }

        /// <summary>
        /// Opens the datasets one after the other, in name order.
        /// </summary>
        public IEnumerator<Hdf5Dataset> GetEnumerator()
        {
            return parent.OpenChildren<Hdf5Dataset>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
