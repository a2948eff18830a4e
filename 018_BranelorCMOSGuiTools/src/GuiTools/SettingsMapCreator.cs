using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Branelor.CMOS.Base;
using Branelor.CMOS.Tools;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// Colour maps of the sensor array maps (see <see cref="MapCreator"/> for the colours).
    /// </summary>
    public enum enColorMap
    {
        /// <summary>Jet (blue over cyan and yellow to red) whose lowest colour is transparent.</summary>
        jetClear,
        /// <summary>Black to yellow.</summary>
        BlackYellow,
        /// <summary>Black to white.</summary>
        luminance,
        /// <summary>Black over blue and cyan to white.</summary>
        HotBlue,
        /// <summary>Blue over white to red, white in the middle of the range.</summary>
        BlueWhiteRed
    }

    /// <summary>
    /// Settings of a <see cref="MapCreator"/>: how a sensor's value is taken from its data, the colour
    /// map and its range.
    /// </summary>
    public class SettingsMapCreator : SettingsBase
    {
        /// <summary>
        /// Arguments of <see cref="EvtMinMax"/>.
        /// </summary>
        public class SettingsEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the settings whose range changed.
            /// </summary>
            public SettingsMapCreator Settings { get; private set; }

            /// <summary>
            /// Initializes the arguments.
            /// </summary>
            public SettingsEventArgs(SettingsMapCreator settings)
            {
                Settings = settings;
            }
        }

        private long min;
        private long max;

        /// <summary>
        /// Type name of the settings in files.
        /// </summary>
        public static string Type = "SettingsMapCreator";

        /// <summary>
        /// Type ID of the settings in files.
        /// </summary>
        public static Guid TypeID = Guid.Parse("5B0E8C61-7D44-4B8A-9E0B-2F6A3C1D9E47");

        /// <summary>
        /// Raised when <see cref="Min"/> or <see cref="Max"/> changes, also when the automatic range
        /// of a map changes them.
        /// </summary>
        public event Action<SettingsEventArgs> EvtMinMax;

        /// <summary>
        /// Initializes the settings: Raw values, jetClear, range 0..100, fixed range, not inverted.
        /// </summary>
        /// <param name="name">The instance name.</param>
        public SettingsMapCreator(string name)
        {
            Version = 1;
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            ActivityType = enActivityType.Raw;
            ColorMap = enColorMap.jetClear;
            min = 0;
            max = 100;
        }

        /// <summary>
        /// Gets or sets how a sensor's value is taken from the frames of its data packet.
        /// </summary>
        public enActivityType ActivityType { get; set; }

        /// <summary>
        /// Gets or sets the colour map.
        /// </summary>
        public enColorMap ColorMap { get; set; }

        /// <summary>
        /// Gets or sets whether the colour map runs from its last colour to its first.
        /// </summary>
        public bool InvertMap { get; set; }

        /// <summary>
        /// Gets or sets whether each map takes its range from its own smallest and largest value
        /// (and writes them into <see cref="Min"/> and <see cref="Max"/>).
        /// </summary>
        public bool AutoMinMax { get; set; }

        /// <summary>
        /// Gets or sets the value shown with the first colour (in the unit of the data).
        /// </summary>
        public long Min
        {
            get { return min; }
            set
            {
                if (min != value)
                {
                    min = value;
                    EvtMinMax?.Invoke(new SettingsEventArgs(this));
                }
            }
        }

        /// <summary>
        /// Gets or sets the value shown with the last colour (in the unit of the data).
        /// </summary>
        public long Max
        {
            get { return max; }
            set
            {
                if (max != value)
                {
                    max = value;
                    EvtMinMax?.Invoke(new SettingsEventArgs(this));
                }
            }
        }

        /// <summary>
        /// Gets the names of the selectable colour maps.
        /// </summary>
        public List<string> SelectableColorMaps => new List<string>(Enum.GetNames(typeof(enColorMap)));

        /// <summary>
        /// Copies all values from another SettingsMapCreator; other types are ignored.
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            var s = copyFrom as SettingsMapCreator;
            if (s != null && copyFrom.GetType() == typeof(SettingsMapCreator))
            {
                ActivityType = s.ActivityType;
                ColorMap = s.ColorMap;
                InvertMap = s.InvertMap;
                AutoMinMax = s.AutoMinMax;
                Min = s.Min;
                Max = s.Max;
                NotifyReset();
            }
        }

        /// <summary>
        /// Gets the compound member names and types of the record, in <see cref="ToArray"/> order.
        /// </summary>
        public override List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("ActivityType", enRawDataType.String),
                new Tuple<string, enRawDataType>("ColorMap", enRawDataType.String),
                new Tuple<string, enRawDataType>("InvertMap", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("AutoMinMax", enRawDataType.Int32),
                new Tuple<string, enRawDataType>("Min", enRawDataType.Int64),
                new Tuple<string, enRawDataType>("Max", enRawDataType.Int64),
            };
        }

        /// <summary>
        /// Writes the settings as one packed record; the enums are 8-byte pointers to ANSI strings.
        /// </summary>
        public override byte[] ToArray()
        {
            var buffer = new List<byte>();
            buffer.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi(ActivityType.ToString()).ToInt64()));
            buffer.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi(ColorMap.ToString()).ToInt64()));
            buffer.AddRange(BitConverter.GetBytes(InvertMap ? 1 : 0));
            buffer.AddRange(BitConverter.GetBytes(AutoMinMax ? 1 : 0));
            buffer.AddRange(BitConverter.GetBytes(Min));
            buffer.AddRange(BitConverter.GetBytes(Max));
            return buffer.ToArray();
        }

        /// <summary>
        /// Reads the settings back from a record written by <see cref="ToArray"/>.
        /// </summary>
        public override void ToObject(byte[] buffer, int version)
        {
            ActivityType = (enActivityType)Enum.Parse(typeof(enActivityType), ReadString(buffer, 0));
            ColorMap = (enColorMap)Enum.Parse(typeof(enColorMap), ReadString(buffer, 8));
            InvertMap = BitConverter.ToInt32(buffer, 16) != 0;
            AutoMinMax = BitConverter.ToInt32(buffer, 20) != 0;
            Min = BitConverter.ToInt64(buffer, 24);
            Max = BitConverter.ToInt64(buffer, 32);
        }

        /// <summary>
        /// Value equality over all values (exact type only).
        /// </summary>
        public override bool Equals(object obj)
        {
            var s = obj as SettingsMapCreator;
            return s != null && s.GetType() == GetType() && ActivityType == s.ActivityType && ColorMap == s.ColorMap &&
                   InvertMap == s.InvertMap && AutoMinMax == s.AutoMinMax && Min == s.Min && Max == s.Max;
        }

        /// <summary>
        /// Hash over the same values as <see cref="Equals"/>.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (int)ActivityType;
                hashCode = (hashCode * 397) ^ (int)ColorMap;
                hashCode = (hashCode * 397) ^ InvertMap.GetHashCode();
                hashCode = (hashCode * 397) ^ AutoMinMax.GetHashCode();
                hashCode = (hashCode * 397) ^ Min.GetHashCode();
                hashCode = (hashCode * 397) ^ Max.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// Reads an 8-byte char* member of a record.
        /// </summary>
        internal static string ReadString(byte[] buffer, int offset)
        {
            return Marshal.PtrToStringAnsi(new IntPtr(BitConverter.ToInt64(buffer, offset)));
        }
    }
}
