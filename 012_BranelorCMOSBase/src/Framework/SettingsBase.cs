using System;
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// Base of every settings class. A settings object is stored in HDF5 as a one-record compound
    /// dataset: <see cref="GetH5DataType"/> names the members, <see cref="ToArray"/> packs the
    /// record and <see cref="ToObject"/> reads it back. String members are 8-byte char* pointers
    /// (from Marshal.StringToHGlobalAnsi), int and bool take 4 bytes, long and double 8.
    /// Serializable (without its event handlers), because settings are sent to other processes.
    /// </summary>
    [Serializable]
    public abstract class SettingsBase
    {
        /// <summary>
        /// Identifies the settings; the dataset is named after ID.Instance and tagged with ID.TypeID.
        /// </summary>
        public Identifier ID { get; set; } = new Identifier();

        /// <summary>
        /// Layout version of the stored record, written as the dataset's "Version" attribute.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// When false, <see cref="NotifyReset"/> raises nothing.
        /// </summary>
        public bool Notify { get; set; }

        /// <summary>
        /// Raised by <see cref="NotifyReset"/> after the settings were replaced as a whole.
        /// </summary>
        [field: NonSerialized]
        public event Action EvtReset;

        /// <summary>
        /// Copies the values of another settings object of the same type.
        /// </summary>
        public abstract void Copy(SettingsBase copyFrom);

        /// <summary>
        /// Raises <see cref="EvtReset"/> if <see cref="Notify"/> is on.
        /// </summary>
        protected void NotifyReset()
        {
            if (Notify)
            {
                EvtReset?.Invoke();
            }
        }

        /// <summary>
        /// The names and types of the stored record's members, in <see cref="ToArray"/> order.
        /// Settings without stored values have none.
        /// </summary>
        public virtual List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return new List<Tuple<string, enRawDataType>>();
        }

        /// <summary>
        /// Packs the settings into one record of the type <see cref="GetH5DataType"/> describes.
        /// </summary>
        public virtual byte[] ToArray()
        {
            return new byte[0];
        }

        /// <summary>
        /// Reads the settings from a record written by <see cref="ToArray"/> in layout version
        /// <paramref name="version"/>.
        /// </summary>
        public virtual void ToObject(byte[] buffer, int version)
        {
        }
    }
}
