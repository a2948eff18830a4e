using System;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Names an HDF5 object by type and instance. On disk it is the four string attributes
    /// "ID.Type", "ID.TypeID", "ID.Instance" and "ID.InstanceID" (GUIDs as strings); readers find
    /// objects by TypeID. Serializable, because settings that hold it are sent to other processes.
    /// </summary>
    [Serializable]
    public class Identifier
    {
        private const string prefix = "ID.";

        /// <summary>
        /// Gets or sets the type name.
        /// </summary>
        public string Type { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the type ID.
        /// </summary>
        public Guid TypeID { get; set; }

        /// <summary>
        /// Gets or sets the instance name (also the name of the object in the file).
        /// </summary>
        public string Instance { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the instance ID.
        /// </summary>
        public Guid InstanceID { get; set; }

        /// <summary>
        /// Initializes an empty identifier.
        /// </summary>
        public Identifier()
        {
        }

        /// <summary>
        /// Initializes an identifier.
        /// </summary>
        public Identifier(string type, Guid typeID, string instance, Guid instanceID)
        {
            Type = type;
            TypeID = typeID;
            Instance = instance;
            InstanceID = instanceID;
        }

        /// <summary>
        /// Copies all four values of another identifier into this one.
        /// </summary>
        public void Copy(Identifier source)
        {
            Type = source.Type;
            TypeID = source.TypeID;
            Instance = source.Instance;
            InstanceID = source.InstanceID;
        }

        /// <summary>
        /// Reads the identifier attributes of a group or dataset; missing ones give empty values.
        /// </summary>
        public void Read(Hdf5Object item)
        {
            Type = ReadString(item, nameof(Type));
            TypeID = ReadGuid(item, nameof(TypeID));
            Instance = ReadString(item, nameof(Instance));
            InstanceID = ReadGuid(item, nameof(InstanceID));
        }

        /// <summary>
        /// Writes the identifier attributes to a group or dataset, replacing existing ones.
        /// </summary>
        public void Write(Hdf5Object item)
        {
            item.Attributes.Add(prefix + nameof(Type), Type ?? string.Empty);
            item.Attributes.Add(prefix + nameof(TypeID), TypeID.ToString());
            item.Attributes.Add(prefix + nameof(Instance), Instance ?? string.Empty);
            item.Attributes.Add(prefix + nameof(InstanceID), InstanceID.ToString());
        }

        private static string ReadString(Hdf5Object item, string name)
        {
            return item.Attributes.Contains(prefix + name) ? (string)item.Attributes[prefix + name].Value : string.Empty;
        }

        private static Guid ReadGuid(Hdf5Object item, string name)
        {
            Guid.TryParse(ReadString(item, name), out Guid result);
            return result;
        }
    }
}
