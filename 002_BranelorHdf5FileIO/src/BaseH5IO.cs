using System;

namespace Branelor.Hdf5.FileIO
{
    /// <summary>
    /// Type names and IDs of the datasets the layer itself writes.
    /// </summary>
    public static class BaseH5IO
    {
        /// <summary>
        /// Type name of an event dataset (<see cref="DataIOEvent"/>).
        /// </summary>
        public static string TypeEventEntityData = "EventEntityData";

        /// <summary>
        /// Type ID of an event dataset.
        /// </summary>
        public static Guid TypeIDEventEntityData = new Guid("834045be-f32a-42f6-8dff-f11fa5de667e");

        /// <summary>
        /// Type name of a spike meta dataset (written by WriteMetaDataset).
        /// </summary>
        public static string TypeSpikeEntityMeta = "SpikeEntityMeta";

        /// <summary>
        /// Type ID of a spike meta dataset.
        /// </summary>
        public static Guid TypeIDSpikeEntityMeta = new Guid("32cbecf4-f77f-4686-adb5-c703b64f572e");

        /// <summary>
        /// Type name of the file identifier a new file gets.
        /// </summary>
        public static string TypeFile = "File";

        /// <summary>
        /// Type ID of the file identifier a new file gets.
        /// </summary>
        public static Guid TypeIDFile = new Guid("584091c2-0dad-436c-8c0f-527b83518b6a");
    }
}
