/*
 * Holds the summary tool's settings: the analyzed time range, two cursor time stamps, the
 * spike-count bin width, the on flag and the export format. ToArray and ToObject serialize these
 * seven values in one fixed order, and GetH5DataType lists their names and types in that same
 * order, so all three must change together. Copy takes the values from another instance and then
 * calls NotifyReset. Equals and GetHashCode compare by the same seven values rather than by
 * identity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Branelor.CMOS.Base;
using Branelor.Hdf5.FileIO;
using Branelor.DataStream;

namespace Branelor.CMOS.SummaryTool
{
    /// <summary />
    public class SettingsSummaryTool : SettingsToolBase
    {
        /// <summary />
        public static String Type = "SettingsSummaryTool";

        /// <summary />
        public static Guid TypeID = new Guid("CB927CCD-B4BD-40EF-A2C0-B8A929244ACE");

        /// <summary />
        public override List<string> SelectableExportFormats
        {
            get
            {
                // A new list is built on every read, so callers can change it without touching the
                // settings; None is the only format offered.
                List<string> exportFormats = new List<string>();
                exportFormats.Add(enExportFormat.None.ToString());
                return exportFormats;
            }
        }

        /// <summary />
        public override List<string> SelectableExport
        {
            get
            {
                // This tool offers no export items, so callers always get an empty list.
                List<string> exportItems = new List<string>();
                return exportItems;
            }
        }

        /// <summary />
        public long SelectedCursor1TimeStamp { get; set; }

        /// <summary />
        public long SelectedCursor2TimeStamp { get; set; }

        /// <summary />
        public long SpikeCountBinning { get; set; }

        /// <summary />
        public long AnalyzedFromTimeStamp { get; set; }

        /// <summary />
        public long AnalyzedToTimeStamp { get; set; }

        /// <summary />
        /// <param name="name"></param>
        public SettingsSummaryTool(string name)
        {
            // A fresh Guid is created per instance, so two instances with the same name still get
            // distinct IDs.
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            Version = 1;
            Notify = true;
            ExportFormat = enExportFormat.None;
            // The settings control shows 10000 as a 10 ms bin.
            SpikeCountBinning = 10000;
            SelectedCursor1TimeStamp = 0;
            SelectedCursor2TimeStamp = 0;
            AnalyzedFromTimeStamp = 0;
            AnalyzedToTimeStamp = 0;
        }

        /// <summary />
        /// <param name="copyFrom"></param>
        public override void Copy(SettingsBase copyFrom)
        {
            // Input of any other type is ignored entirely, including the NotifyReset call.
            if (copyFrom is SettingsSummaryTool)
            {
                var from = copyFrom as SettingsSummaryTool;
                if (from != null)
                {
                    // ID, Version and Notify are not copied, so the target keeps its own identity.
                    On = from.On;
                    ExportFormat = from.ExportFormat;
                    AnalyzedFromTimeStamp = from.AnalyzedFromTimeStamp;
                    AnalyzedToTimeStamp = from.AnalyzedToTimeStamp;
                    SelectedCursor1TimeStamp = from.SelectedCursor1TimeStamp;
                    SelectedCursor2TimeStamp = from.SelectedCursor2TimeStamp;
                    SpikeCountBinning = from.SpikeCountBinning;
                }

                // Called once, after all seven fields are assigned, rather than once per field.
                NotifyReset();
            }
        }

        /// <summary />
        /// <returns></returns>
        public override byte[] ToArray()
        {
            var memStream = new MemoryStream();
            var writer = new BinaryWriter(memStream);
            // Writes not the text itself but the Int64 address of an unmanaged ANSI copy made by
            // StringToHGlobalAnsi, so the buffer can be restored only in a process where that
            // memory still exists.
            writer.Write(Marshal.StringToHGlobalAnsi(On.ToString().Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(ExportFormat.ToString().Trim()).ToInt64());
            writer.Write(AnalyzedFromTimeStamp);
            writer.Write(AnalyzedToTimeStamp);
            writer.Write(SelectedCursor1TimeStamp);
            writer.Write(SelectedCursor2TimeStamp);
            // Seven Int64 values are written, so the returned array is always 56 bytes.
            writer.Write(SpikeCountBinning);
            return memStream.ToArray();
        }

        /// <summary />
        /// <param name="buffer"></param>
        /// <param name="version"></param>
        public override void ToObject(byte[] buffer, Int32 version)
        {
            // Expects the 56-byte layout written by ToArray; a shorter buffer makes ReadInt64
            // throw EndOfStreamException. The version argument is not consulted.
            var memStream = new MemoryStream(buffer);
            var reader = new BinaryReader(memStream);

            // Reads the stored address and copies the ANSI text from it; bool.Parse accepts the
            // "True" or "False" produced by ToString.
            On = bool.Parse(Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
            // Enum.Parse by name reverses the ToString call in ToArray.
            ExportFormat =
                (enExportFormat)
                    (Enum.Parse(typeof(enExportFormat), Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64()))));
            // The remaining fields are read in exactly the order ToArray wrote them.
            AnalyzedFromTimeStamp = reader.ReadInt64();
            AnalyzedToTimeStamp = reader.ReadInt64();
            SelectedCursor1TimeStamp = reader.ReadInt64();
            SelectedCursor2TimeStamp = reader.ReadInt64();
            SpikeCountBinning = reader.ReadInt64();
        }

        /// <summary />
        /// <returns></returns>
        public override List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            // Entries follow ToArray's field order; SpikeCountBinning is declared with the
            // TimeStamp type, like the time stamps.
            var description = new List<Tuple<string, enRawDataType>>
                              {
                                  new Tuple<string, enRawDataType>("On", enRawDataType.String),
                                  new Tuple<string, enRawDataType>("ExportFormat", enRawDataType.String),
                                  new Tuple<string, enRawDataType>("AnalyzedFromTimeStamp", enRawDataType.TimeStamp),
                                  new Tuple<string, enRawDataType>("AnalyzedToTimeStamp", enRawDataType.TimeStamp),
                                  new Tuple<string, enRawDataType>("SelectedCursor1TimeStamp", enRawDataType.TimeStamp),
                                  new Tuple<string, enRawDataType>("SelectedCursor2TimeStamp", enRawDataType.TimeStamp),
                                  new Tuple<string, enRawDataType>("SpikeCountBinning", enRawDataType.TimeStamp)
                              };
            return description;
        }

        /// <summary />
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // An exact type check, so an instance of a derived class is never equal, even when its
            // values match.
            if (obj.GetType() != typeof(SettingsSummaryTool))
            {
                return false;
            }
            return Equals((SettingsSummaryTool)obj);
        }

        /// <summary />
        /// <param name="other"></param>
        /// <returns></returns>
        private bool Equals(SettingsSummaryTool other)
        {
            // Compares the same seven fields that Copy transfers and ToArray writes; ID is not
            // compared, so instances with different names but equal values are equal.
            return
                On == other.On &&
                ExportFormat == other.ExportFormat &&
                SelectedCursor1TimeStamp == other.SelectedCursor1TimeStamp &&
                (SelectedCursor2TimeStamp) == other.SelectedCursor2TimeStamp &&
                (SpikeCountBinning) == other.SpikeCountBinning &&
                AnalyzedFromTimeStamp == other.AnalyzedFromTimeStamp &&
                AnalyzedToTimeStamp == other.AnalyzedToTimeStamp;
        }

        /// <summary />
        /// <returns></returns>
        public override int GetHashCode()
        {
            // unchecked lets the multiply-and-xor wrap on overflow instead of throwing in checked
            // builds; multiplying by 397 before each xor makes field order matter.
            unchecked
            {
                // Starts from the enum's integer value; each Int64 field then contributes its own
                // GetHashCode.
                var hashCode = (int)ExportFormat;
                hashCode = (hashCode * 397) ^ SelectedCursor1TimeStamp.GetHashCode();
                hashCode = (hashCode * 397) ^ SelectedCursor2TimeStamp.GetHashCode();
                hashCode = (hashCode * 397) ^ SpikeCountBinning.GetHashCode();
                hashCode = (hashCode * 397) ^ AnalyzedFromTimeStamp.GetHashCode();
                hashCode = (hashCode * 397) ^ AnalyzedToTimeStamp.GetHashCode();
                hashCode = (hashCode * 397) ^ On.GetHashCode();
                return hashCode;
            }
        }
    }
}
