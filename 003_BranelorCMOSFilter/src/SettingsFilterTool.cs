/*
 * Settings for the filter tool: an on/off flag and an export format, with copying, binary
 * conversion, HDF5 type description and value equality over those two fields.
 */
using Branelor.CMOS.Base;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Branelor.CMOS.Filter
{
    public class SettingsFilterTool : SettingsToolBase
    {
        public static string Type = "SettingsFilterTool";
        public static Guid TypeID = new Guid("B181CEED-337D-4BDA-99EC-E7E624CF49D0");

        /// <summary>
        /// Only Data is offered as an export format, and export itself is reported as Unavailable.
        /// </summary>
        public override List<string> SelectableExportFormats
        {
            get
            {
                return new List<string>() { enExportFormat.Data.ToString() };
            }
        }

        public override List<string> SelectableExport
        {
            get
            {
                return new List<string>() { enExport.Unavailable.ToString() };
            }
        }

        /// <summary>
        /// Each instance gets the fixed Type and TypeID plus a fresh GUID, so two instances with
        /// the same name still have distinct identifiers.
        /// </summary>
        public SettingsFilterTool(string name)
        {
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            Version = 1;
            Notify = true;
            this.ExportFormat = enExportFormat.Data;
        }

        /// <summary>
        /// Fields are copied only from another SettingsFilterTool; NotifyReset runs in either case.
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            if (copyFrom is SettingsFilterTool)
            {
                SettingsFilterTool source = copyFrom as SettingsFilterTool;

                this.On = source.On;
                this.ExportFormat = source.ExportFormat;
            }

            NotifyReset();
        }

        /// <summary>
        /// Each value is written as the 64-bit address of an ANSI copy of its text made by
        /// Marshal.StringToHGlobalAnsi, so the 16-byte result holds two addresses rather than the
        /// text.
        /// </summary>
        public override byte[] ToArray()
        {
            MemoryStream mStr = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(mStr);

            bw.Write(Marshal.StringToHGlobalAnsi(On.ToString().Trim()).ToInt64());
            bw.Write(Marshal.StringToHGlobalAnsi(ExportFormat.ToString().Trim()).ToInt64());

            return mStr.ToArray();
        }

        /// <summary>
        /// Reads the two addresses in the order ToArray wrote them and parses the text found there;
        /// version is not used.
        /// </summary>
        public override void ToObject(byte[] buffer, int version)
        {
            BinaryReader br = new BinaryReader(new MemoryStream(buffer));
            On = bool.Parse(Marshal.PtrToStringAnsi(new IntPtr(br.ReadInt64())));
            ExportFormat = (enExportFormat)Enum.Parse(typeof(enExportFormat), Marshal.PtrToStringAnsi(new IntPtr(br.ReadInt64())));
        }

        /// <summary>
        /// Names and order match the two fields handled above, both typed as strings.
        /// </summary>
        public override List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return new List<Tuple<string, enRawDataType>> 
            {
                new Tuple<string,enRawDataType>("On",enRawDataType.String),
                new Tuple<string,enRawDataType>("ExportFormat",enRawDataType.String),
            };
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type test, so an instance of a derived type never compares equal.
            if (obj.GetType() != typeof(SettingsFilterTool)) return false;
            return Equals((SettingsFilterTool)obj);
        }

        protected bool Equals(SettingsFilterTool other)
        {
            return On == other.On
                && ExportFormat == other.ExportFormat;
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplication wrap instead of throwing in a checked context.
            unchecked
            {
                return ((int)ExportFormat * 397) ^ On.GetHashCode();
            }
        }
    }
}
