using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Branelor.CMOS.Base;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.SpikeSorter.Settings
{
    /// <summary>
    /// Defines all parameters for a unit detection and sorting.
    /// </summary>
    [Serializable]
    public class SettingsSorterGeneral : SettingsBase
    {
        /// <summary>
        /// Type and TypeID are passed into the Identifier built in the constructor, so changing
        /// either stops records written under the old identity from matching this class.
        /// </summary>
        public static string Type = "SettingsSorterGeneral";
        public static Guid TypeID = Guid.Parse("62BC7B9F-7EEA-4A88-A438-C618067D49F4");

        /// <summary>
        ///   Number of features for each unit.
        /// </summary>
        public int Embedding { get; set; }

        /// <summary>
        /// Eigenvalue solver type.
        /// </summary>
        public enOnlinePCAAlgorithm OnlinePcaAlgorithm { get; set; }
        
        /// <summary>
        /// Minimum ROI size for triggering the algorithm.
        /// </summary>
        public int UnitsPerRoiLowerBound { get; set; }

        /// <summary>
        /// Selects whether to use an absolute upper bound on a ROI to determine its number of units,
        /// or to compute the number of units from the electrode density.
        /// </summary>
        public enUnitUpperBoundSource UnitsPerRoiUpperBoundSource { get; set; }

        /// <summary>
        /// Maximum electrode density assumed when computing the number of units a ROI.
        /// The number of units is then determined based on the physical size of the ROI
        /// measured in pitch lengths^2 (electrodes^2).
        /// </summary>
        public int UnitsPerRoiCellDensity { get; set; }

        /// <summary>
        /// Maximum ROI size for triggering the algorithm.
        /// </summary>
        public int UnitsPerRoiUpperBound { get; set; }

        /// <summary>
        ///   Maximum number of iterations computing the unmixing matrix.
        /// </summary>
        public int IcaMaxIterations { get; set; }

        /// <summary>
        ///   Factor for adjusting convergence precision( 1e(f) ) while computing the unmixing matrix.
        /// </summary>
        public int IcaToleranceExponent { get; set; }

        /// <summary>
        ///   Defines whether you want to use fixed intialization in the de-mixing. Setting "True" might be faster but may
        ///   lead to other features in the results.
        /// </summary>
        public bool IcaFixedInitialization { get; set; }

        /// <summary>
        /// Eigenvalue solver types.
        /// </summary>
        public enum enOnlinePCAAlgorithm
        {
            EvdBased,
            SvdBased
        }

        /// <summary>
        /// Selects whether to use an absolute upper bound on a ROI to determine its number of units,
        /// or to compute the number of units from the electrode density.
        /// </summary>
        public enum enUnitUpperBoundSource
        {
            Absolute,
            FromDensity
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="SettingsSorterGeneral" /> class.
        /// </summary>
        /// <param name="name">   The name. Unique identification of a dataset in file system.</param>
        public SettingsSorterGeneral(string name)
        {
            Version = 1;
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            Embedding = 5;
            OnlinePcaAlgorithm = enOnlinePCAAlgorithm.EvdBased;
            UnitsPerRoiLowerBound = 5;
            UnitsPerRoiUpperBoundSource = enUnitUpperBoundSource.Absolute;
            UnitsPerRoiUpperBound = 30;
            // Only consulted when UnitsPerRoiUpperBoundSource is FromDensity; otherwise
            // UnitsPerRoiUpperBound applies.
            UnitsPerRoiCellDensity = 2000;
            IcaMaxIterations = 1000;
            // The tolerance is 10 raised to this exponent, so -4 means a precision of 1e-4.
            IcaToleranceExponent = -4;
            IcaFixedInitialization = false;
            
        }
        /// <summary>
        /// This function creates a byte array from the data in the class.
        /// </summary>
        /// <returns>byte[] with the settings in the class></returns>
        public override byte[] ToArray()
        {
            List<byte> buffer = new List<byte>();

            // Field order and widths here must match ToObject exactly: 4-byte ints and 8-byte
            // pointer-sized slots, 36 bytes in all for this layout.
            buffer.AddRange(BitConverter.GetBytes(Embedding));
            
            // The enum is stored as the 8-byte address of an unmanaged ANSI copy of its name, not
            // as the text itself, so the record takes 8 bytes here however long the name is.
            buffer.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi(OnlinePcaAlgorithm.ToString()).ToInt64()));
            
            buffer.AddRange(BitConverter.GetBytes(UnitsPerRoiLowerBound));
            buffer.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi(UnitsPerRoiUpperBoundSource.ToString()).ToInt64()));
            buffer.AddRange(BitConverter.GetBytes(UnitsPerRoiCellDensity));
            buffer.AddRange(BitConverter.GetBytes(UnitsPerRoiUpperBound));
            
            buffer.AddRange(BitConverter.GetBytes(IcaMaxIterations));
            buffer.AddRange(BitConverter.GetBytes(IcaToleranceExponent));
            buffer.AddRange(BitConverter.GetBytes(Convert.ToInt32(IcaFixedInitialization)));
            
            return buffer.ToArray();
        }

        /// <summary>
        /// This function expands the data in buffer to the class parameters.
        /// </summary>
        /// <param name="buffer">byte[] got from H5 with file</param>
        /// <param name="version">byte[] got from H5 with file</param>
        public override void ToObject(byte[] buffer, int version)
        {
            int offset = 0;
            ToObject(buffer, version, ref offset);
        }

        /// <summary>
        /// Reads fields in the same order ToArray writes them and advances offset past each, so a
        /// caller can continue reading further records from the same buffer.
        /// </summary>
        public void ToObject(byte[] buffer, int version, ref int offset)
        {
            Embedding = BitConverter.ToInt32(buffer, offset);
            offset += 4;

            // The 8 bytes are turned back into an address and the ANSI string there is parsed by
            // name, so renaming an enum member makes Enum.Parse throw for previously stored
            // values.
            OnlinePcaAlgorithm = (enOnlinePCAAlgorithm)Enum.Parse(typeof(enOnlinePCAAlgorithm), Marshal.PtrToStringAnsi(new IntPtr(BitConverter.ToInt64(buffer, offset))));
            offset += 8;

            UnitsPerRoiLowerBound = BitConverter.ToInt32(buffer, offset);
            offset += 4;

            UnitsPerRoiUpperBoundSource = (enUnitUpperBoundSource)Enum.Parse(typeof(enUnitUpperBoundSource), Marshal.PtrToStringAnsi(new IntPtr(BitConverter.ToInt64(buffer, offset))));
            offset += 8;

            UnitsPerRoiCellDensity = BitConverter.ToInt32(buffer, offset);
            offset += 4;

            UnitsPerRoiUpperBound = BitConverter.ToInt32(buffer, offset);
            offset += 4;

            IcaMaxIterations = BitConverter.ToInt32(buffer, offset);
            offset += 4;

            IcaToleranceExponent = BitConverter.ToInt32(buffer, offset);
            offset += 4;

            // Any nonzero int reads back as true; ToArray only ever writes 0 or 1.
            IcaFixedInitialization = Convert.ToBoolean(BitConverter.ToInt32(buffer, offset));
            offset += 4;
        }

        /// <summary>
        /// This function returns the dataset types and names for the H5 file. Function will later be extended when
        /// the dataset will expand.
        /// </summary>
        public override List<Tuple<string, DataStream.enRawDataType>> GetH5DataType()
        {
            // Names and types must list the fields in the same order and with the same types as
            // ToArray writes them; the enum fields appear as String.
            return new List<Tuple<string, DataStream.enRawDataType>>()
            {
                new Tuple<string, DataStream.enRawDataType>("Embedding", DataStream.enRawDataType.Int32),
                new Tuple<string, DataStream.enRawDataType>("OnlinePcaAlgorithm", DataStream.enRawDataType.String),
                new Tuple<string, DataStream.enRawDataType>("UnitsPerRoiLowerBound", DataStream.enRawDataType.Int32),
                new Tuple<string, DataStream.enRawDataType>("UnitsPerRoiUpperBoundSource", DataStream.enRawDataType.String),
                new Tuple<string, DataStream.enRawDataType>("UnitsPerRoiCellDensity", DataStream.enRawDataType.Int32),
                new Tuple<string, DataStream.enRawDataType>("UnitsPerRoiUpperBound", DataStream.enRawDataType.Int32),
                new Tuple<string, DataStream.enRawDataType>("IcaMaxIterations", DataStream.enRawDataType.Int32),
                new Tuple<string, DataStream.enRawDataType>("IcaToleranceExponent", DataStream.enRawDataType.Int32),
                new Tuple<string, DataStream.enRawDataType>("IcaFixedInitialization", DataStream.enRawDataType.Int32),
            };
        }

        /// <summary>
        /// Copies all parameters from SettingsSorterGeneral.
        /// </summary>
        /// <param name="copyFrom">The SettingsBase object to copy from.</param>
        public override void Copy(SettingsBase copyFrom)
        {
            var copySettings = copyFrom as SettingsSorterGeneral;
            if (copySettings != null)
            {
                Embedding = copySettings.Embedding;
                OnlinePcaAlgorithm = copySettings.OnlinePcaAlgorithm;
                UnitsPerRoiLowerBound = copySettings.UnitsPerRoiLowerBound;
                UnitsPerRoiUpperBoundSource = copySettings.UnitsPerRoiUpperBoundSource;
                UnitsPerRoiCellDensity = copySettings.UnitsPerRoiCellDensity;
                UnitsPerRoiUpperBound = copySettings.UnitsPerRoiUpperBound;
                IcaMaxIterations = copySettings.IcaMaxIterations;
                IcaToleranceExponent = copySettings.IcaToleranceExponent;
                IcaFixedInitialization = copySettings.IcaFixedInitialization;
                // Reset listeners are notified only when the source has this exact type; any other
                // source leaves the object untouched and silent.
                NotifyReset();
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type comparison, so a subclass instance never equals a base instance even with
            // matching fields.
            if (obj.GetType() != typeof(SettingsSorterGeneral)) return false;
            return Equals((SettingsSorterGeneral)obj);
        }

        private bool Equals(SettingsSorterGeneral other)
        {
            return Embedding == other.Embedding
                   && OnlinePcaAlgorithm == other.OnlinePcaAlgorithm
                   && UnitsPerRoiLowerBound == other.UnitsPerRoiLowerBound
                   && UnitsPerRoiUpperBoundSource == other.UnitsPerRoiUpperBoundSource
                   && UnitsPerRoiCellDensity == other.UnitsPerRoiCellDensity
                   && UnitsPerRoiUpperBound == other.UnitsPerRoiUpperBound
                   && IcaMaxIterations == other.IcaMaxIterations
                   && IcaToleranceExponent == other.IcaToleranceExponent
                   && IcaFixedInitialization == other.IcaFixedInitialization;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same fields Equals compares so equal objects give equal hashes;
                // unchecked lets the multiply-by-397 steps wrap silently.
                int hashCode = Embedding;
                hashCode = (hashCode * 397) ^ (int)OnlinePcaAlgorithm;
                hashCode = (hashCode * 397) ^ UnitsPerRoiLowerBound;
                hashCode = (hashCode * 397) ^ (int)UnitsPerRoiUpperBoundSource;
                hashCode = (hashCode * 397) ^ UnitsPerRoiCellDensity;
                hashCode = (hashCode * 397) ^ UnitsPerRoiUpperBound;
                hashCode = (hashCode * 397) ^ IcaMaxIterations;
                hashCode = (hashCode * 397) ^ IcaToleranceExponent;
                hashCode = (hashCode * 397) ^ IcaFixedInitialization.GetHashCode();
                return hashCode;
            }
        }
    }
}
