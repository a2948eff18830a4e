/*
 * Holds the settings of the network explorer tool: the time-stamp and sensor data sources it
 * reads, export choices, activity threshold factors, movie stepping and looping, Gaussian
 * filtering, and how neuron footprints and the network are shown. The constructor sets the
 * defaults. Copy, ToArray/ToObject and GetH5DataType each carry the same fields between an
 * instance, a versioned binary buffer and a named column layout, so a new field must be added to
 * all of them in matching order. Equals and GetHashCode compare by value over those fields, and
 * two properties raise a change event on every assignment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Branelor.CMOS.Base;
using Branelor.CMOS.GuiTools.NeuronLayout;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.NetworkExplorer
{
    /// <summary>
    /// Tool-specific settings object built on SettingsToolBase. The persisted buffer format is
    /// selected by the Version number set in the constructor.
    /// </summary>
    public class SettingsNetworkExplorer : SettingsToolBase
    {
        public static string Type = "SettingsNetworkExplorer";
        public static Guid TypeID = new Guid("44B29FBA-EC5C-48B5-8E0E-02AD9B9AC83A");
        
        /// <summary>
        /// The explicit numbers give each member a fixed value, but the buffer stores the member
        /// name as text, not the number.
        /// </summary>
        public enum enNeuronFootprintSource { None = 0, SpikeLatency = 1, SpikeAmplitude = 2 };
        private enNeuronFootprintSource neuronFootprintSource;

        private enViewMode networkView;

        /// <summary>
        /// Raised from the NeuronFootprintSource setter and the NetworkView setter below, with no
        /// arguments, so a handler reads the new value back from the property.
        /// </summary>
        public event Action EvtNeuronFootprintSource;
        public event Action EvtNetworkView;

        public decimal ActivityThresholdFactorSpikes { get; set; }
        public decimal ActivityThresholdFactorSta { get; set; }
        public int FramesPerSingleStep { get; set; }
        public long WaitBetweenMovieFrames { get; set; }
        public bool LoopMovie { get; set; }

        /// <summary>
        /// A new list is built on every read, so a caller may change the returned list without
        /// affecting later reads; CSV is the only format offered.
        /// </summary>
        public override List<string> SelectableExportFormats { get { return new List<string>() { enExportFormat.CSV.ToString() }; } }
        public override List<string> SelectableExport { get { return new List<string>() { enExport.All.ToString(), enExport.Selected.ToString() }; } }

        /// <summary>
        /// Lists every enum member, None included, in ascending value order, as Enum.GetValues
        /// returns them.
        /// </summary>
        public List<enNeuronFootprintSource> SelectableNeuronFootprintSources { get { return Enum.GetValues(typeof(enNeuronFootprintSource)).Cast<enNeuronFootprintSource>().ToList(); } }
        public enNeuronFootprintSource NeuronFootprintSource
        {
            get { return neuronFootprintSource; }
            // The event fires on every assignment, even when the value has not changed, and also
            // during Copy and ToObject.
            set
            {
                neuronFootprintSource = value;
                EvtNeuronFootprintSource?.Invoke();
            }
        }

        public List<enViewMode> SelectableNetworkViews { get { return Enum.GetValues(typeof(enViewMode)).Cast<enViewMode>().ToList(); } }
        public enViewMode NetworkView
        {
            get { return networkView; }
            set
            {
                networkView = value;
                EvtNetworkView?.Invoke();
            }
        }

        /// <summary>
        /// Candidate sources that TimeStampDataSourceIsValid checks InTimeStampDataSource against;
        /// this list is never written to the buffer and is not compared by Equals.
        /// </summary>
        public List<Identifier> SelectableTimeStampSources { get; set; }
        public Identifier InTimeStampDataSource { get; set; }
        public Identifier InSensorDataSource { get; set; }

        public bool ApplyGaussianFilter { get; set; }
        public double GaussianKernelSigma { get; set; }


        /// <summary>
        /// Every property is given a value here, so an object filled by ToObject from an older
        /// version keeps these defaults for any field that version lacks.
        /// </summary>
        public SettingsNetworkExplorer(string name)
        {
            ID = new Identifier(Type, TypeID, name, Guid.NewGuid());
            // ToObject branches on this number; it must be raised whenever the layout written by
            // ToArray changes.
            Version = 3;

            Notify = true;
            SelectableTimeStampSources = new List<Identifier>();
            InTimeStampDataSource = new Identifier();
            InSensorDataSource = new Identifier();
            ExportFormat = enExportFormat.CSV;
            Export = enExport.All;
            ActivityThresholdFactorSta = 0;
            ActivityThresholdFactorSpikes = 0;
            LoopMovie = true;
            FramesPerSingleStep = 1;
            WaitBetweenMovieFrames = 0;
            ApplyGaussianFilter = true;
            GaussianKernelSigma = 0.5;
            // Assigned through the properties, so their events are invoked, but no handler can be
            // attached yet while the constructor runs.
            NeuronFootprintSource = enNeuronFootprintSource.SpikeAmplitude;

            NetworkView = enViewMode.Network;
        }

        /// <summary>
        /// Copies every persisted setting from another instance of this exact class; any other
        /// argument, null included, is ignored without error.
        /// </summary>
        public override void Copy(SettingsBase copyFrom)
        {
            SettingsNetworkExplorer newObj = copyFrom as SettingsNetworkExplorer;
            if (newObj != null)
            {
                InTimeStampDataSource.Copy(newObj.InTimeStampDataSource);
                InSensorDataSource.Copy(newObj.InSensorDataSource);
                On = newObj.On;
                ExportFormat = newObj.ExportFormat;
                Export = newObj.Export;
                ActivityThresholdFactorSpikes = newObj.ActivityThresholdFactorSpikes;
                ActivityThresholdFactorSta = newObj.ActivityThresholdFactorSta;
                FramesPerSingleStep = newObj.FramesPerSingleStep;
                LoopMovie = newObj.LoopMovie;
                // Only the list reference is assigned, so both objects then share one list
                // instance and changes made through either are seen by both.
                SelectableTimeStampSources = newObj.SelectableTimeStampSources;
                WaitBetweenMovieFrames = newObj.WaitBetweenMovieFrames;
                ApplyGaussianFilter = newObj.ApplyGaussianFilter;
                GaussianKernelSigma = newObj.GaussianKernelSigma;
                // These two assignments raise EvtNeuronFootprintSource and EvtNetworkView before
                // NotifyReset runs.
                NeuronFootprintSource = newObj.NeuronFootprintSource;
                NetworkView = newObj.NetworkView;
                // Called once, after all fields have been set.
                NotifyReset();
            }
        }

        /// <summary>
        /// Writes the twenty fields in a fixed order that ToObject reads back and GetH5DataType
        /// names. Strings, bools and enums are written as the Int64 returned by
        /// Marshal.StringToHGlobalAnsi, and ToObject turns that back into text with
        /// PtrToStringAnsi.
        /// </summary>
        public override byte[] ToArray()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(ms);
            // The bool is turned into its text, "True" or "False", which bool.Parse accepts when
            // reading.
            writer.Write(Marshal.StringToHGlobalAnsi(On.ToString().Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(InTimeStampDataSource.Type.Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(InTimeStampDataSource.TypeID.ToString().Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(InTimeStampDataSource.Instance.Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(InTimeStampDataSource.InstanceID.ToString().Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(InSensorDataSource.Type.Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(InSensorDataSource.TypeID.ToString().Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(InSensorDataSource.Instance.Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(InSensorDataSource.InstanceID.ToString().Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(ExportFormat.ToString().Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(Export.ToString().Trim()).ToInt64());
            // The decimal is stored as an 8-byte double, so a value with more significant digits
            // than a double holds comes back rounded.
            writer.Write((double)ActivityThresholdFactorSpikes);
            writer.Write((double)ActivityThresholdFactorSta);
            // Four bytes, which ToObject reads with ReadInt32; this is the only 32-bit field in
            // the buffer.
            writer.Write(FramesPerSingleStep);
            writer.Write(Marshal.StringToHGlobalAnsi(LoopMovie.ToString().Trim()).ToInt64());
            // Eight raw bytes. Version 3 has no slot between LoopMovie and this value.
            writer.Write(WaitBetweenMovieFrames);
            writer.Write(Marshal.StringToHGlobalAnsi(ApplyGaussianFilter.ToString().Trim()).ToInt64());
            writer.Write(GaussianKernelSigma);
            writer.Write(Marshal.StringToHGlobalAnsi(NeuronFootprintSource.ToString().Trim()).ToInt64());
            writer.Write(Marshal.StringToHGlobalAnsi(NetworkView.ToString().Trim()).ToInt64());
            return ms.ToArray();
        }

        /// <summary>
        /// Reads the fields in the order ToArray writes them. Version selects which trailing fields
        /// exist, and any field not present keeps its current value.
        /// </summary>
        public override void ToObject(byte[] buffer, int version)
        {
            MemoryStream ms = new MemoryStream(buffer);
            BinaryReader reader = new BinaryReader(ms);
            // bool.Parse throws if the text is not a form of "True" or "False", and Guid.Parse
            // below throws on malformed text, so a bad slot stops the read partway.
            On = bool.Parse(Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
            string type = Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64()));
            Guid typeID = Guid.Parse(Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
            string instance = Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64()));
            Guid instanceID = Guid.Parse(Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
            // A new Identifier replaces the old one, rather than copying into it as Copy does.
            InTimeStampDataSource = new Identifier(type, typeID, instance, instanceID);
            type = Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64()));
            typeID = Guid.Parse(Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
            instance = Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64()));
            instanceID = Guid.Parse(Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
            InSensorDataSource = new Identifier(type, typeID, instance, instanceID);
            // Enum.Parse matches the member name written by ToArray. A name that no longer exists
            // in the enum throws.
            ExportFormat = (enExportFormat)Enum.Parse(typeof(enExportFormat), Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
            Export = (enExport)Enum.Parse(typeof(enExport), Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
            // A double read back is converted to decimal. An infinite or NaN value would throw
            // here.
            ActivityThresholdFactorSpikes = (decimal)reader.ReadDouble();
            ActivityThresholdFactorSta = (decimal)reader.ReadDouble();
            FramesPerSingleStep = reader.ReadInt32();
            LoopMovie = bool.Parse(Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));

            // Versions 1 and 2 keep one more string slot after LoopMovie, which is read only to
            // step past its eight bytes and is then discarded.
            if (version <= 2)
            {
                string dummy = Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64()));
            }
            // Worked layouts after LoopMovie: version 1 has only the discarded slot; version 2 has
            // the discarded slot and then the wait value; version 3 has the wait value and then
            // the four fields below.
            if (version >= 2)
            {
                WaitBetweenMovieFrames = (long)reader.ReadInt64();
            }
            // Filter and view settings exist only from version 3 on. Older buffers leave them at
            // their constructor values.
            if (version >= 3)
            {
                ApplyGaussianFilter = bool.Parse(Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
                GaussianKernelSigma = (double)reader.ReadDouble();
                NeuronFootprintSource = (enNeuronFootprintSource)Enum.Parse(typeof(enNeuronFootprintSource), Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
                NetworkView = (enViewMode)Enum.Parse(typeof(enViewMode), Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
            }
        }

        /// <summary>
        /// Names each slot of the buffer and gives its stored type, in the same order as ToArray.
        /// The twenty entries must stay aligned one-to-one with the twenty writes there. Bools and
        /// enums are listed as String because they are written as text handles.
        /// </summary>
        public override List<Tuple<string, Branelor.DataStream.enRawDataType>> GetH5DataType()
        {
            List<Tuple<string, Branelor.DataStream.enRawDataType>> dstructArray = new List<Tuple<string, Branelor.DataStream.enRawDataType>>();

            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("On", Branelor.DataStream.enRawDataType.String));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("TimeStampSource.Type", Branelor.DataStream.enRawDataType.String));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("TimeStampSource.TypeID", Branelor.DataStream.enRawDataType.String));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("TimeStampSource.Instance", Branelor.DataStream.enRawDataType.String));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("TimeStampSource.InstanceID", Branelor.DataStream.enRawDataType.String));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("SensorDataSource.Type", Branelor.DataStream.enRawDataType.String));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("SensorDataSource.TypeID", Branelor.DataStream.enRawDataType.String));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("SensorDataSource.Instance", Branelor.DataStream.enRawDataType.String));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("SensorDataSource.InstanceID", Branelor.DataStream.enRawDataType.String));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("ExportFormat", Branelor.DataStream.enRawDataType.String));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("Export", Branelor.DataStream.enRawDataType.String));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("ActivityThresholdFactorSpikes", Branelor.DataStream.enRawDataType.Double));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("ActivityThresholdFactorSta", Branelor.DataStream.enRawDataType.Double));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("FramesPerSingleStep", Branelor.DataStream.enRawDataType.Int32));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("LoopMovie", Branelor.DataStream.enRawDataType.String));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("WaitBetweenMovieFrames", Branelor.DataStream.enRawDataType.Int64));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("ApplyGaussianFilter", Branelor.DataStream.enRawDataType.String));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("GaussianKernelSigma", Branelor.DataStream.enRawDataType.Double));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("NeuronFootprintSource", Branelor.DataStream.enRawDataType.String));
            dstructArray.Add(new Tuple<string, Branelor.DataStream.enRawDataType>("NetworkView", Branelor.DataStream.enRawDataType.String));
            
            return dstructArray;
        }
        
        /// <summary>
        /// True only if some selectable source matches the current time-stamp source on all four
        /// identifier parts; an empty list always gives false.
        /// </summary>
        public bool TimeStampDataSourceIsValid()
        {
            return SelectableTimeStampSources.Any(x => DataSourceEquals(x, InTimeStampDataSource));
        }

        /// <summary>
        /// Value equality; a null argument gives false and the same reference gives true without
        /// comparing fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type is required, so an instance of a derived class never equals this one,
            // even with identical fields.
            if (obj.GetType() != typeof(SettingsNetworkExplorer)) return false;
            return Equals((SettingsNetworkExplorer)obj);
        }

        /// <summary>
        /// Compares every persisted field. ID, Version and SelectableTimeStampSources take no part
        /// in it.
        /// </summary>
        private bool Equals(SettingsNetworkExplorer other)
        {
            return ActivityThresholdFactorSpikes == other.ActivityThresholdFactorSpikes && ActivityThresholdFactorSta == other.ActivityThresholdFactorSta &&
                FramesPerSingleStep == other.FramesPerSingleStep && WaitBetweenMovieFrames == other.WaitBetweenMovieFrames && LoopMovie == other.LoopMovie &&
                    ExportFormat == other.ExportFormat && Export == other.Export &&
                   DataSourceEquals(InTimeStampDataSource, other.InTimeStampDataSource) &&
                    DataSourceEquals(InSensorDataSource, other.InSensorDataSource) &&
                    On == other.On &&
                    ApplyGaussianFilter == other.ApplyGaussianFilter && GaussianKernelSigma == other.GaussianKernelSigma &&
                    NeuronFootprintSource == other.NeuronFootprintSource && NetworkView == other.NetworkView;
        }
        
        /// <summary>
        /// Two identifiers match only when TypeID, Type, InstanceID and Instance all agree.
        /// </summary>
        private bool DataSourceEquals(Identifier id1, Identifier id2) 
        {
            return id1.TypeID.Equals(id2.TypeID) && id1.Type == id2.Type && id1.InstanceID.Equals(id2.InstanceID) && id1.Instance.Equals(id2.Instance);
        }
        
        /// <summary>
        /// Folds each field into the running value by multiplying by 397 and XOR-ing in the field's
        /// hash. Products beyond the int range wrap in the default unchecked context. Example: if
        /// the first hash is 2 and FramesPerSingleStep is 1, the second step gives (2 × 397) ^ h,
        /// and the next gives that result × 397 XOR 1.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = ActivityThresholdFactorSpikes.GetHashCode();
            hashCode = (hashCode * 397) ^ ActivityThresholdFactorSta.GetHashCode();
            // The int is used as its own hash.
            hashCode = (hashCode * 397) ^ FramesPerSingleStep;
            hashCode = (hashCode * 397) ^ (WaitBetweenMovieFrames).GetHashCode();
            hashCode = (hashCode * 397) ^ LoopMovie.GetHashCode();
            // Enums are cast to their underlying int value.
            hashCode = (hashCode * 397) ^ (int)ExportFormat;
            hashCode = (hashCode * 397) ^ (int)Export;
            hashCode = (hashCode * 397) ^ On.GetHashCode();
            // A null identifier contributes 0, and otherwise the identifier's own GetHashCode is
            // used.
            hashCode = (hashCode * 397) ^ (InTimeStampDataSource != null ? InTimeStampDataSource.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (InSensorDataSource != null ? InSensorDataSource.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ ApplyGaussianFilter.GetHashCode();
            hashCode = (hashCode * 397) ^ GaussianKernelSigma.GetHashCode();
            hashCode = (hashCode * 397) ^ NeuronFootprintSource.GetHashCode();
            hashCode = (hashCode * 397) ^ NetworkView.GetHashCode();
            return hashCode;
        }
    }
}
