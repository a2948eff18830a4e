/*
 * Holds the spike sorter tool's switch and export choices and converts them to and from a byte
 * buffer for HDF5 storage. ToArray and ToObject use a fixed layout of four 8-byte fields in the
 * order On, ExportFormat, Export, ExportData, and GetH5DataType lists the same names in that
 * order. Copy, Equals and GetHashCode all cover the same four values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Branelor.CMOS.Base;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.SpikeSorter.Settings
{
    public class SettingsSpikeSorter : SettingsToolBase
    {
        public static string Type = "SettingsSpikeSorter";
        public static Guid TypeID = Guid.Parse("1C08FA3F-6167-4337-BA02-94521BE5042F");

        internal static object enExportType;

        /// <summary>
        /// Each call builds a new one-item list, so CSV is the only format offered.
        /// </summary>
        public override List<string> SelectableExportFormats => new List<string>() { enExportFormat.CSV.ToString() };

        public override List<string> SelectableExport => new List<string>() { enExport.All.ToString() };

        public enum enExportData
        {
            Aggregate,
            Timestamps,
            Cutouts,
            Source
        }

        /// <summary>
        /// Defaults: CSV format, export All, and Aggregate export data.
        /// </summary>
        public SettingsSpikeSorter(string name)
        {
            Version = 1;
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            ExportFormat = enExportFormat.CSV;
            Export = enExport.All;
            ExportData = enExportData.Aggregate;
        }

        /// <summary>
        /// Gives the enum member names in declaration order: Aggregate, Timestamps, Cutouts,
        /// Source.
        /// </summary>
        public List<string> SelectableExportData => new List<string>(Enum.GetNames(typeof(enExportData)));
        public enExportData ExportData { get; set; }

        /// <summary>
        /// This function creates a byte array from the data in the class.
        /// </summary>
        /// <returns>byte[] with the settings in the class></returns>
        public override byte[] ToArray()
        {
            List<byte> buffer = new List<byte>();

            // Each value is turned into text, copied as an unmanaged ANSI string, and stored as
            // that string's 64-bit address, giving 32 bytes in total.
            buffer.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi(On.ToString()).ToInt64()));
            buffer.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi(ExportFormat.ToString()).ToInt64()));
            buffer.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi(Export.ToString()).ToInt64()));
            buffer.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi(ExportData.ToString()).ToInt64()));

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
        /// version is not read. offset advances by 8 per field, 0 to 8, 16, 24 and ends at 32, so a
        /// caller can go on reading from the same buffer.
        /// </summary>
        public void ToObject(byte[] buffer, int version, ref int offset)
        {
            // Convert.ToBoolean accepts the "True" or "False" text that bool.ToString wrote.
            On = Convert.ToBoolean(Marshal.PtrToStringAnsi(new IntPtr(BitConverter.ToInt64(buffer, offset))));
            offset += 8;

            // Enum.Parse throws if the text is not a member name of enExportFormat.
            ExportFormat = (enExportFormat)Enum.Parse(typeof(enExportFormat), Marshal.PtrToStringAnsi(new IntPtr(BitConverter.ToInt64(buffer, offset))));

            offset += 8;

            Export = (enExport)Enum.Parse(typeof(enExport), Marshal.PtrToStringAnsi(new IntPtr(BitConverter.ToInt64(buffer, offset))));

            offset += 8;

            ExportData = (enExportData)Enum.Parse(typeof(enExportData), Marshal.PtrToStringAnsi(new IntPtr(BitConverter.ToInt64(buffer, offset))));

            offset += 8;
        }

        /// <summary>
        /// This function returns the dataset types and names for the H5 file. Function will later be extended when
        /// the dataset will expand.
        /// </summary>
        public override List<Tuple<string, DataStream.enRawDataType>> GetH5DataType()
        {
            // Entry order and names match the field order in ToArray and ToObject.
            return new List<Tuple<string, DataStream.enRawDataType>>()
            {
                new Tuple<string, DataStream.enRawDataType>("On", DataStream.enRawDataType.String),
                new Tuple<string, DataStream.enRawDataType>("ExportFormat", DataStream.enRawDataType.String),
                new Tuple<string, DataStream.enRawDataType>("Export", DataStream.enRawDataType.String),
                new Tuple<string, DataStream.enRawDataType>("ExportData", DataStream.enRawDataType.String)
            };
        }

        /// <summary>
        /// Copies all parameters from SettingsSpikeSorter.
        /// </summary>
        /// <param name="copyFrom">The SettingsBase object to copy from.</param>
        public override void Copy(SettingsBase copyFrom)
        {
            var copySettings = copyFrom as SettingsSpikeSorter;
            // Any other settings type is ignored and NotifyReset is not raised.
            if (copySettings != null)
            {
                On = copySettings.On;
                Export = copySettings.Export;
                ExportData = copySettings.ExportData;
                ExportFormat = copySettings.ExportFormat;

                NotifyReset();
            }
        }

        public override bool Equals(object obj)
        {
            // The as cast makes null or a different type unequal, while subclasses of
            // SettingsSpikeSorter can still compare equal.
            var s = obj as SettingsSpikeSorter;
            return s != null &&
                   On == s.On &&
                   ExportFormat == s.ExportFormat &&
                   Export == s.Export &&
                   ExportData == s.ExportData;
        }

        public override int GetHashCode()
        {
            // Mixes the same four values that Equals compares, so equal objects get equal hash
            // codes.
            var hashCode = 314845986;
            hashCode = hashCode * -1521134295 + On.GetHashCode();
            hashCode = hashCode * -1521134295 + ExportFormat.GetHashCode();
            hashCode = hashCode * -1521134295 + Export.GetHashCode();
            hashCode = hashCode * -1521134295 + ExportData.GetHashCode();
            return hashCode;
        }
    }
}
