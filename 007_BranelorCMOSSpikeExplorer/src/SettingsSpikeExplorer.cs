/*
 * Holds the spike explorer's settings. A collection groups four settings objects (explorer,
 * detector, peak finder and map creator), each created with a fixed name, and copies or compares
 * them member by member. The explorer's own settings hold the export format, the export scope, the
 * peak-activity and waveform flags and a list of selected sensors. ToArray turns them into a byte
 * buffer and ToObject rebuilds them from it, reading the fields in the same order they were
 * written. GetH5DataType declares those same six fields, in that order, as string columns for HDF5
 * storage through the base class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Branelor.CMOS.Base;
using Branelor.CMOS.GuiTools;
using Branelor.CMOS.Tools;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.SpikeExplorer
{
    /// <summary>
    /// Groups the four settings objects used by the spike explorer so they can be copied, compared
    /// and written out together.
    /// </summary>
    public class SettingsSpikeExplorerCollection
    {
        public SettingsSpikeExplorer SpikeExplorer { get; set; }
        public SettingsSpikeDetector SpikeDetector { get; set; }
        public SettingsPeakFinder SpikePeakActivity { get; set; }
        public SettingsMapCreator MapCreator { get; set; }
    
        public SettingsSpikeExplorerCollection()
        {
            SpikeExplorer = new SettingsSpikeExplorer("SettingsSpikeExplorer");
            SpikeDetector = new SettingsSpikeDetector("SettingsSpikeDetector");
            // The peak finder settings get a name that refers to spike peak activity, which
            // matches this property's name rather than the settings type's name.
            SpikePeakActivity = new SettingsPeakFinder("SettingsSpikePeakActivity");
            MapCreator = new SettingsMapCreator("SettingsMapCreator");
        }

        /// <summary>
        /// Copies values into the existing member objects instead of replacing them, so any
        /// references already held to SpikeExplorer and the other members stay valid. Each member's
        /// own Copy decides which values it takes.
        /// </summary>
        public void Copy(SettingsSpikeExplorerCollection newSettings)
        {
            SpikeExplorer.Copy(newSettings.SpikeExplorer);
            SpikeDetector.Copy(newSettings.SpikeDetector);
            SpikePeakActivity.Copy(newSettings.SpikePeakActivity);
            MapCreator.Copy(newSettings.MapCreator);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so an instance of a derived type never equals a
            // collection, even with equal members.
            if (obj.GetType() != typeof (SettingsSpikeExplorerCollection)) return false;
            return Equals((SettingsSpikeExplorerCollection) obj);
        }

        private bool Equals(SettingsSpikeExplorerCollection other)
        {
            // The static object.Equals compares each pair: two null members count as equal, and
            // otherwise the member's own Equals override decides.
            return Equals(SpikeExplorer, other.SpikeExplorer) && Equals(SpikeDetector, other.SpikeDetector) &&
                   Equals(SpikePeakActivity, other.SpikePeakActivity) && Equals(MapCreator, other.MapCreator);
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running value by 397 and XORs in the next member's hash,
            // with a null member contributing 0. unchecked lets the multiplication wrap instead of
            // throwing. For example, a running value of 2 and a next hash of 5 give 2*397 = 794,
            // and 794 ^ 5 = 799.
            unchecked
            {
                var hashCode = (SpikeExplorer != null ? SpikeExplorer.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (SpikeDetector != null ? SpikeDetector.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (SpikePeakActivity != null ? SpikePeakActivity.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (MapCreator != null ? MapCreator.GetHashCode() : 0);
                return hashCode;
            }
        }
    }

    public class SettingsSpikeExplorer : SettingsToolBase
    {
        /// <summary>
        /// Indexes of the selected sensors. Copy transfers them, and ToArray stores them as a
        /// space-separated list.
        /// </summary>
        internal NotificationList<int> SelectedSensors = new NotificationList<int>(); 

        public static string Type = "SettingsSpikeExplorer";
        /// <summary>
        /// Type and TypeID, together with the instance name and a fresh Guid, make up the
        /// Identifier built in the constructor.
        /// </summary>
        public static Guid TypeID = new Guid("EF54EF3D-3619-43AA-87BA-DC5F57F7E861");

        public bool ExportWaveforms { get; set; }

        public override List<string> SelectableExportFormats
        {
            // A new list is built on every read, so a caller can change the returned list without
            // affecting later reads.
            get { return new List<string>() {enExportFormat.Csv.ToString(), enExportFormat.Hdf5.ToString()}; }
        }

        public override List<string> SelectableExport
        {
            get { return new List<string>() {enExport.All.ToString(), enExport.Selected.ToString()}; }
        }

        public bool FindPeakActivity { get; set; }

        /// <summary>
        /// Defaults are CSV export of all data, peak-activity search and waveform export switched
        /// on, notification on, and version 1. Every instance gets a new Guid in its identifier, so
        /// two instances with the same name still have different IDs.
        /// </summary>
        public SettingsSpikeExplorer(string name)
        {
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            Version = 1;
            Notify = true;
            ExportFormat = enExportFormat.Csv;
            Export = enExport.All;
            FindPeakActivity = true;
            ExportWaveforms = true;
        }

        public override void Copy(SettingsBase copyFrom)
        {
            // Acts only when the source is a SettingsSpikeExplorer; for any other settings type
            // this object stays unchanged. The identifier and Version are not copied.
            if (copyFrom is SettingsSpikeExplorer)
            {
                var t = copyFrom as SettingsSpikeExplorer;
                On = t.On;
                ExportFormat = t.ExportFormat;
                Export = t.Export;
                FindPeakActivity = t.FindPeakActivity;
                ExportWaveforms = t.ExportWaveforms;
                // Set fills this object's own sensor list; the field is never reassigned to the
                // source's NotificationList instance.
                SelectedSensors.Set(t.SelectedSensors.GetList());
                NotifyReset();
            }
        }

        /// <summary>
        /// Writes six 64-bit values in a fixed order: On, ExportFormat, Export, FindPeakActivity,
        /// ExportWaveforms, then the selected sensors. ToObject reads them back in that order and
        /// GetH5DataType lists them in that order, so all three must change together.
        /// </summary>
        public override byte[] ToArray()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(Marshal.StringToHGlobalAnsi(On.ToString().Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(ExportFormat.ToString().Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(Export.ToString().Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(FindPeakActivity.ToString().Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(ExportWaveforms.ToString().Trim()).ToInt64());
            // A space follows every sensor, so sensors 3 and 17 become "3 17 ", and an empty list
            // gives an empty string.
            string selectedlist = "";
            foreach (int val in SelectedSensors)
            {
                selectedlist += val.ToString() + " ";
            }
            writer.Write(Marshal.StringToHGlobalAnsi(selectedlist).ToInt64());
            return stream.ToArray();
        }

        public override void ToObject(byte[] buffer, int version)
        {
            // The list is cleared first so that parsing fills an empty list. bool.Parse and
            // Enum.Parse throw when the text is not a valid value.
            SelectedSensors.Clear();
            BinaryReader reader = new BinaryReader(new MemoryStream(buffer));
            On = bool.Parse(Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
            ExportFormat = (enExportFormat)Enum.Parse(typeof(enExportFormat), Marshal.PtrToStringAnsi((IntPtr)reader.ReadInt64()));
            Export = (enExport)Enum.Parse(typeof(enExport), Marshal.PtrToStringAnsi((IntPtr)reader.ReadInt64()));
            FindPeakActivity = bool.Parse(Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
            ExportWaveforms = bool.Parse(Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
            // Trailing spaces are trimmed before the split, so "3 17 " yields "3" and "17". The
            // length check skips empty tokens, such as the single empty token an empty list
            // produces.
            var s = Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())).TrimEnd(' ').Split(' ');
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i].Length > 0)
                {
                    SelectedSensors.Add(int.Parse(s[i]));
                }
            }
        }

        public override List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            // Every field, including the boolean flags and the sensor list, is declared as a
            // string, in the same order that ToArray writes them.
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("On", enRawDataType.String),
                new Tuple<string, enRawDataType>("ExportFormat", enRawDataType.String),
                new Tuple<string, enRawDataType>("Export", enRawDataType.String),
                new Tuple<string, enRawDataType>("FindPeakActivity", enRawDataType.String),
                new Tuple<string, enRawDataType>("ExportWaveforms", enRawDataType.String),
                new Tuple<string, enRawDataType>("SelectedSensors", enRawDataType.String)
            };
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof (SettingsSpikeExplorer)) return false;
            return Equals((SettingsSpikeExplorer) obj);
        }

        private bool Equals(SettingsSpikeExplorer other)
        {
            // Compares the export format, the export scope, both flags and On.
            return ExportFormat == other.ExportFormat && Export == other.Export && ExportWaveforms == other.ExportWaveforms && FindPeakActivity == other.FindPeakActivity && On == other.On;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same multiply-by-397 and XOR scheme as the collection, with the enums
                // cast to int.
                var hashCode = (int) ExportFormat;
                hashCode = (hashCode*397) ^ (int) Export;
                hashCode = (hashCode*397) ^ ExportWaveforms.GetHashCode();
                hashCode = (hashCode*397) ^ FindPeakActivity.GetHashCode();
                hashCode = (hashCode*397) ^ On.GetHashCode();
                return hashCode;
            }
        }
    }
}
