using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Branelor.DataStream;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// Base of the settings of a tool: whether the tool is on, and how it exports its results.
    /// Unless a tool stores more, its record holds On, ExportFormat and Export as strings.
    /// </summary>
    public abstract class SettingsToolBase : SettingsBase
    {
        /// <summary>
        /// Export formats. The names are stored in the settings records.
        /// </summary>
        public enum enExportFormat
        {
            None,
            Data,
            ToolsExport,
            CSVExport,
            CSV,
            Csv,
            Hdf5,
            McDat
        }

        /// <summary>
        /// What is exported. The names are stored in the settings records.
        /// </summary>
        public enum enExport
        {
            All,
            Selected,
            Current,
            Metadata,
            Neurons,
            Sensor,
            Unavailable
        }

        /// <summary>
        /// Whether the tool is switched on.
        /// </summary>
        public bool On { get; set; }

        /// <summary>
        /// The chosen export format.
        /// </summary>
        public enExportFormat ExportFormat { get; set; }

        /// <summary>
        /// What is exported.
        /// </summary>
        public enExport Export { get; set; }

        /// <summary>
        /// The names of the export formats the tool offers.
        /// </summary>
        public abstract List<string> SelectableExportFormats { get; }

        /// <summary>
        /// The names of the export choices the tool offers.
        /// </summary>
        public abstract List<string> SelectableExport { get; }

        /// <inheritdoc/>
        public override List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("On", enRawDataType.String),
                new Tuple<string, enRawDataType>("ExportFormat", enRawDataType.String),
                new Tuple<string, enRawDataType>("Export", enRawDataType.String)
            };
        }

        /// <inheritdoc/>
        public override byte[] ToArray()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(Marshal.StringToHGlobalAnsi(On.ToString()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(ExportFormat.ToString()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(Export.ToString()).ToInt64());
            return stream.ToArray();
        }

        /// <inheritdoc/>
        public override void ToObject(byte[] buffer, int version)
        {
            var reader = new BinaryReader(new MemoryStream(buffer));
            On = bool.Parse(Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
            ExportFormat = (enExportFormat)Enum.Parse(typeof(enExportFormat), Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
            Export = (enExport)Enum.Parse(typeof(enExport), Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
        }
    }
}
