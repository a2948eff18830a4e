/*
 * Writes spike sorter results into an HDF5 source group and reads them back into a shared DataIO
 * object. Export adds a source group carrying the From/To range and ROI attributes, the sorter
 * settings, a table of all units and a legacy projection matrix, and then one group per unit with
 * five datasets: info, peaks, source signal, STAs and unmixing. Import reads the meta data and
 * settings, loads the unit groups in UnitID order, and picks each dataset by its type GUID
 * attribute rather than by its name. A unit is rejected if any of its five datasets is missing.
 * Per-channel arrays are stored as rows sorted by channel ID, and the matching ID list is kept in
 * a space-separated attribute.
 */
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.FileIO;
using Branelor.CMOS.SpikeSorter.Caching;
using Branelor.CMOS.SpikeSorter.Properties;
using Branelor.CMOS.SpikeSorter.Settings;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using Branelor.InstrumentBase;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Branelor.Tools;
using Buffer = System.Buffer;
using Convert = System.Convert;

namespace Branelor.CMOS.SpikeSorter.DummyFileIO
{
    /// <summary>
    /// Unit numbering is 1-based throughout: the position in DataIO.Units plus one becomes the
    /// record ID in the unit table, the "Unit n" group name and the UnitID attribute.
    /// </summary>
    public class SpikeSorterHdf5IO : BaseToolHdf5IO
    {
        /// <summary>
        /// Carries data in both directions. Export reads Settings, Units, From/To and the ROI
        /// range. Import overwrites Units, From/To, the ROI range and the error fields, and fills
        /// the existing Settings sub-objects in place.
        /// </summary>
        public class DataIO : IToolDataIO
        {
            public SettingsSpikeSorterCollection Settings { get; set; }
            public List<NeuronUnit> Units { get; set; }
            public long From { get; set; }
            public long To { get; set; }

            public bool HasError { get; set; }
            public string ErrorMessage { get; set; }

            public long RoiFrom { get; set; }
            public long RoiTo { get; set; }
        }

        /// <summary>
        /// The same instance passed to the constructor is the one Import mutates, so callers read
        /// results from their own DataIO reference.
        /// </summary>
        private readonly DataIO dataIO;
        /// <summary>
        /// Used only on export, where Width * Height sets the channel row count of the projection
        /// matrix.
        /// </summary>
        private readonly Frame sensorFrame;
        /// <summary>
        /// Used only on import, to map unmixing channel IDs to sensor grid positions for each
        /// unit's ROI.
        /// </summary>
        private readonly SettingsCMOSMea settings;
        /// <summary>
        /// Optional; when set, imported units get a cache-backed source signal instead of their
        /// default one.
        /// </summary>
        private readonly DataCache cache;

        #region ID

        //Tool version of data source group.
        private static int dataSourceGroupVersion = 1;

        //Backward compatibility
        private const string projectionMatrixName = "Projection Matrix";
        private static Guid projectionMatrixID = Guid.Parse("3FA908A3-FAC9-4A80-96A1-310D9BCDF617");

        //New/changed format
        private const string unitInfoName = "Unit Info";
        private static Guid unitInfoID = Guid.Parse("AE5E3DBC-CCA6-4565-8647-E681821A1801");

        //New group/dataset IDs
        private const string unitListName = "Units";
        /// <summary>
        /// Import matches datasets by these GUIDs through the type ID attribute, so changing a
        /// value stops existing files written with the old value from matching.
        /// </summary>
        private static Guid unitListID = Guid.Parse("7CFFD022-C99E-42C2-B9F7-F79BE7B4DFE6");
        private const string peaksName = "Peaks";
        private static Guid peaksID = Guid.Parse("147721C1-1CA8-4A16-B697-08FBEFDDC180");
        private const string sourceName = "Source";
        private static Guid sourceID = Guid.Parse("4B383EE7-F561-4DBD-ABC9-1C0BF831C02C");
        private const string staName = "RoiSTAs";
        private static Guid staID = Guid.Parse("58C6E2A7-281C-4ACE-884C-69F706BBC75E");
        private const string unmixingName = "Unmixing";
        private static Guid unmixingID = Guid.Parse("1DC2E95D-F66E-4A95-B3F9-A40DA9533601");

        //New structural IDs
        private static Guid unitGroupTypeID = Guid.Parse("0E5A97DF-9DE0-4A22-AB8C-54845C1FF3B9");
        /// <summary>
        /// Used only as the group's type name; import recognises unit groups by unitGroupTypeID,
        /// not by this string.
        /// </summary>
        private const string unitGroupTypeName = "SingleUnit";
        /// <summary>
        /// Holds ascending channel IDs separated by spaces; row i of the STA or unmixing dataset
        /// belongs to the i-th ID.
        /// </summary>
        private const string channelIDAttribute = "ChannelIDs";

        /// <summary>
        /// Attribute key from which import reads the type GUID of every group and dataset; items
        /// without it are skipped.
        /// </summary>
        private const string typeIDName = "ID." + nameof(Identifier.TypeID);

        #endregion

        /// <summary>
        /// cache may be null. dataIO must not be null, because both export and import dereference
        /// it.
        /// </summary>
        public SpikeSorterHdf5IO(Identifier id, DataIO dataIO, Frame sensorFrame, SettingsCMOSMea settings, DataCache cache = null) : base(id)
        {
            this.dataIO = dataIO;
            this.sensorFrame = sensorFrame;
            this.settings = settings;
            this.cache = cache;
        }

        /// <summary>
        /// Blocks on the async export; any exception raised inside it comes back wrapped in an
        /// AggregateException by Task.Wait.
        /// </summary>
        public override void Export(Writer writer)
        {
            ExportAsync(writer).Wait();
        }

        /// <summary>
        /// The source group is written first, because every later group and dataset is created as
        /// its child.
        /// </summary>
        public async Task ExportAsync(Writer writer)
        {
            //Common source meta data
            Hdf5Group dataSource = WriteDataSource(writer, dataIO);

            //This data is needed to reload the results in the UI.
            if (dataIO.Settings != null)
                WriteSorterSettings(writer, dataSource, dataIO.Settings);

            // The non-empty check is required: WriteProjectionMatrix reads units[0] and the first
            // unmixing vector of that unit.
            if (dataIO.Units != null && dataIO.Units.Count > 0)
            {
                //Writes a table filled with unit infos
                WriteUnitTable(writer, dataSource, dataIO.Units);

                //Exports the projection matrix data required by other tools. (Deprecated since it replicated the unit IDs)
                WriteProjectionMatrix(writer, dataSource, dataIO.Units, sensorFrame);

                // Units are awaited one at a time, so only one unit group writes to the writer at
                // any moment.
                for (int i = 0; i < dataIO.Units.Count; i++)
                {
                    //Each unit gets its own group containing all the data attributed to it.
                    await WriteUnitGroup(writer, dataIO.Units[i], dataSource, i + 1);
                }
            }
        }

        /// <summary>
        /// Writes only the source group and the settings, with no unit data, so a template carries
        /// configuration without results.
        /// </summary>
        public override void ExportTemplate(Writer writer)
        {
            Hdf5Group dataSource = WriteDataSource(writer, dataIO);

            if (dataIO.Settings != null)
                WriteSorterSettings(writer, dataSource, dataIO.Settings);
        }


        /// <summary>
        /// Errors do not throw. Units keeps every unit that loaded, and HasError/ErrorMessage
        /// describe the ones that failed.
        /// </summary>
        public override void Import(Hdf5Group group)
        {
            //Read meta information
            DataSourceMeta meta = new DataSourceMeta();
            meta.Read(group);

            //Import settings
            ImportTemplate(group);

            ResultTuple import = ReadUnits(group, out List<NeuronUnit> units);
            dataIO.HasError = !import.IsOK();
            dataIO.ErrorMessage = import.Message;
            dataIO.Units = units;

            dataIO.From = meta.From;
            dataIO.To = meta.To;
            // These attributes are the ones WriteDataSource adds to the source group.
            dataIO.RoiFrom = ReadLongAttribute(group, "Roi.From");
            dataIO.RoiTo = ReadLongAttribute(group, "Roi.To");
        }

        /// <summary>
        /// Reads into the existing sub-objects of dataIO.Settings, so Settings and each of its six
        /// parts must already exist.
        /// </summary>
        public override void ImportTemplate(Hdf5Group group)
        {
            DataSourceMeta sourceData = new DataSourceMeta();
            sourceData.Read(group);

            TryReadSettings(group, dataIO.Settings.SpikeSorter);
            TryReadSettings(group, dataIO.Settings.RoiDetection);
            TryReadSettings(group, dataIO.Settings.SorterComputing);
            TryReadSettings(group, dataIO.Settings.SorterGeneral);
            TryReadSettings(group, dataIO.Settings.PeakDetection);
            TryReadSettings(group, dataIO.Settings.PostProcessing);
        }

        /// <summary>
        /// Writes the same six settings objects, in the same order, that ImportTemplate reads.
        /// </summary>
        private void WriteSorterSettings(Writer writer, Hdf5Group group, SettingsSpikeSorterCollection settings)
        {
            WriteSettings(writer, group, settings.SpikeSorter);
            WriteSettings(writer, group, settings.RoiDetection);
            WriteSettings(writer, group, settings.SorterComputing);
            WriteSettings(writer, group, settings.SorterGeneral);
            WriteSettings(writer, group, settings.PeakDetection);
            WriteSettings(writer, group, settings.PostProcessing);
        }

        /// <summary>
        /// Records are concatenated in ascending key order, and each key is passed in as that
        /// unit's ID. With keys 2 and 1, the record for ID 1 comes first.
        /// </summary>
        private static byte[] SerializeUnits(Dictionary<int, NeuronUnit> units, bool includeTags)
        {
            List<byte> serialized = new List<byte>();

            foreach (var idUnit in units.OrderBy(x => x.Key))
            {
                serialized.AddRange(idUnit.Value.ToArray(idUnit.Key, includeTags));
            }

            return serialized.ToArray();
        }

        /// <summary>
        /// A fresh instance GUID is created on every call, so each export's source group has its
        /// own identifier.
        /// </summary>
        private Hdf5Group WriteDataSource(Writer writer, DataIO info)
        {
            DataSourceMeta meta = CreateDataSourceMeta(dataSourceGroupVersion, info.From, info.To);

            Identifier id = new Identifier(
                SpikeSorterTool.Name,
                SpikeSorterTool.TypeID,
                "Spike Sorter",
                Guid.NewGuid());

            Hdf5Group sourceGroup = writer.AddSourceGroup(id, meta);

            sourceGroup.Attributes.Add("Roi.From", info.RoiFrom);
            sourceGroup.Attributes.Add("Roi.To", info.RoiTo);
            return sourceGroup;
        }

        /// <summary>
        /// Writes one compound record per unit, without tags, with 1-based IDs. Its length equals
        /// units.Count, and that must match the dataset dimension.
        /// </summary>
        private static void WriteUnitTable(Writer writer, Hdf5Group dataSource, List<NeuronUnit> units)
        {
            byte[] serializedUnits = SerializeUnits(CreateUnitDictionary(units), false);

            List<Tuple<string, enRawDataType>> dataType = NeuronUnit.GetH5DataType();

            ulong[] dims = { (ulong)units.Count };
            WriteDataSet(writer, dataSource, unitListName, 1, dataType, dims, serializedUnits, unitListID);
        }

        /// <summary>
        /// Maps positions to 1-based IDs; three units give the keys 1, 2 and 3.
        /// </summary>
        private static Dictionary<int, NeuronUnit> CreateUnitDictionary(List<NeuronUnit> units)
        {
            var dict = new Dictionary<int, NeuronUnit>();
            for (int i = 0; i < units.Count; i++)
            {
                dict.Add(i + 1, units[i]);
            }
            return dict;
        }

        /// <summary>
        /// Overload for datasets whose elements are all one raw type. The name is used as both
        /// identifier name and display name, and each dataset gets a new instance GUID.
        /// </summary>
        private static Hdf5Dataset WriteDataSet(Writer writer, Hdf5Group parent, string name, int version, enRawDataType dataType, ulong[] dims, byte[] serialized, Guid dataTypeID)
        {
            var id = new Identifier(name, dataTypeID, name, Guid.NewGuid());
            return writer.WriteCustomDataset(parent, id, version, dataType, dims, serialized);
        }

        /// <summary>
        /// Overload for compound records, described as ordered (field name, raw type) pairs that
        /// must match the byte layout of the serialized data.
        /// </summary>
        private static Hdf5Dataset WriteDataSet(Writer writer, Hdf5Group parent, string name, int version, List<Tuple<string, enRawDataType>> dataType, ulong[] dims, byte[] serialized, Guid dataTypeID)
        {
            var id = new Identifier(name, dataTypeID, name, Guid.NewGuid());
            return writer.WriteCustomDataset(parent, id, version, dataType, dims, serialized);
        }

        /// <summary>
        /// The UnitID attribute written here decides load order in OrderUnitGroups, which casts it
        /// to int, so it must stay an int. Tags are joined with ';'.
        /// </summary>
        private static async Task WriteUnitGroup(Writer writer, NeuronUnit unit, Hdf5Group dataSource, int index)
        {
            //Create group
            Identifier id = new Identifier(unitGroupTypeName, unitGroupTypeID, "Unit " + index, Guid.NewGuid());
            Hdf5Group unitGroup = writer.AddGroup(dataSource, id);

            //Add attributes
            unitGroup.Attributes.Add("UnitID", index);
            unitGroup.Attributes.Add("Tags", string.Join(";", unit.Tags));
            unitGroup.Attributes.Add("SensorID", unit.SensorID);
            unitGroup.Attributes.Add("Row", unit.Row);
            unitGroup.Attributes.Add("Column", unit.Column);
            unitGroup.Attributes.Add("Version", 1);

            //Add datasets
            WriteUnitDataset(writer, unit, unitGroup, index);
            // Each dataset is awaited before the next starts, so writer calls for one unit never
            // overlap.
            await WritePeakDataset(writer, unit, unitGroup);
            await WriteSourceDataset(writer, unit, unitGroup);
            await WriteStaDataset(writer, unit, unitGroup);
            WriteUnmixingDataset(writer, unit, unitGroup);
        }

        /// <summary>
        /// Skipped when there is no unmixing data. In that case the unit later fails import,
        /// because the Unmixing dataset is one of the five required ones.
        /// </summary>
        private static void WriteUnmixingDataset(Writer writer, NeuronUnit unit, Hdf5Group unitGroup)
        {
            if (unit.Unmixing != null && unit.Unmixing.Count > 0)
            {
                byte[] serialized = SerializeUnmixingVector(unit);

                // The row length comes from the first vector, so every vector must have that
                // length for the byte buffer and dims to agree.
                ulong[] dims = { (ulong)unit.Unmixing.Count, (ulong)unit.Unmixing.Values.First().Length };
                var ds = WriteDataSet(writer, unitGroup, unmixingName, 1, enRawDataType.Double, dims, serialized, unmixingID);
                // The IDs are sorted with the same OrderBy as the rows in SerializeUnmixingVector,
                // which keeps the row-to-channel pairing that import relies on.
                writer.SetAttribute(ds, enRawDataType.String, channelIDAttribute, string.Join(" ", unit.Unmixing.Keys.OrderBy(x => x).Select(x => x.ToString())));
                writer.SetAttribute(ds, enRawDataType.String, "Dimensions", "Channels x Embedding");
            }
        }

        /// <summary>
        /// Written only when the awaited STA dictionary is non-empty. Tick and the pre/post
        /// intervals are written as Int64 because ReadStaDataset unboxes them as long.
        /// </summary>
        private static async Task WriteStaDataset(Writer writer, NeuronUnit unit, Hdf5Group unitGroup)
        {
            var sta = await unit.STA.GetAsync();
            if (sta != null && sta.Count > 0)
            {
                byte[] serialized = SerializeStas(sta);

                ulong[] dims = { (ulong)sta.Count, (ulong)sta.Values.First().Length };
                var ds = WriteDataSet(writer, unitGroup, staName, 2, enRawDataType.Double, dims, serialized, staID);
                writer.SetAttribute(ds, enRawDataType.String, channelIDAttribute, string.Join(" ", sta.Keys.OrderBy(x => x).Select(x => x.ToString())));
                writer.SetAttribute(ds, enRawDataType.Int64, "Tick", unit.STA.Tick);
                writer.SetAttribute(ds, enRawDataType.Int64, "PreInterval", unit.STA.PreInterval);
                writer.SetAttribute(ds, enRawDataType.Int64, "PostInterval", unit.STA.PostInterval);
                writer.SetAttribute(ds, enRawDataType.String, "Dimensions", "Channels x STA samples");
                writer.SetAttribute(ds, enRawDataType.String, "Unit", "V");
                // Together with Unit "V", this declares the stored values as volts scaled by
                // 10^-9.
                writer.SetAttribute(ds, enRawDataType.Int32, "Exponent", -9);
                writer.SetAttribute(ds, enRawDataType.Int32, "Sweeps", 1);
            }
        }

        /// <summary>
        /// Always written, even for an empty signal. The awaited array must not be null, because
        /// its Length sets the buffer and dims.
        /// </summary>
        private static async Task WriteSourceDataset(Writer writer, NeuronUnit unit, Hdf5Group unitGroup)
        {
            double[] signal = await unit.SourceSignal.GetAsync();

            byte[] serialized = SerializeSourceSignal(signal);

            ulong[] dims = { (ulong)signal.Length };
            var ds = WriteDataSet(writer, unitGroup, sourceName, 1, enRawDataType.Double, dims, serialized, sourceID);
            writer.SetAttribute(ds, enRawDataType.Int64, "Tick", unit.SourceSignal.Tick);
            writer.SetAttribute(ds, enRawDataType.String, "Unit", "None");
            writer.SetAttribute(ds, enRawDataType.Int32, "Exponent", 0);
        }

        /// <summary>
        /// The dimension comes from GetWithoutCutout while the bytes come from GetWithCutoutAsync,
        /// so both must return the same number of peaks.
        /// </summary>
        private static async Task WritePeakDataset(Writer writer, NeuronUnit unit, Hdf5Group unitGroup)
        {
            List<Tuple<string, enRawDataType>> dataType = await GetSpikeDataType(unit);

            byte[] serialized = await SerializeSpikes(unit);

            ulong[] dims = { (ulong)unit.Peaks.GetWithoutCutout().Count };
            var ds = WriteDataSet(writer, unitGroup, peaksName, 1, dataType, dims, serialized, peaksID);
            writer.SetAttribute(ds, enRawDataType.Int64, "Tick", unit.Peaks.Tick);
            // Subtracts the three fixed fields. A cutout of 40 samples gives 43 fields, so 40 is
            // stored, and ReadPeaksDataset reads it back as an int.
            writer.SetAttribute(ds, enRawDataType.Int32, "CutoutSamples", dataType.Count - 3);
            writer.SetAttribute(ds, enRawDataType.Double, "AmplitudeThreshold", unit.Peaks.Threshold);
            writer.SetAttribute(ds, enRawDataType.String, "Unit", "None");
            writer.SetAttribute(ds, enRawDataType.Int32, "Exponent", 0);
        }

        /// <summary>
        /// A single record with tags, keyed by the unit's 1-based index, so it carries the same ID
        /// as its group.
        /// </summary>
        private static void WriteUnitDataset(Writer writer, NeuronUnit unit, Hdf5Group unitGroup, int index)
        {
            var dataType = NeuronUnit.GetH5DataTypeWithTags();

            var serializedUnit = SerializeUnits(new Dictionary<int, NeuronUnit> { [index] = unit }, true);
            ulong[] dims = { 1 };
            WriteDataSet(writer, unitGroup, unitInfoName, 1, dataType, dims, serializedUnit, unitInfoID);
        }


        /// <summary>
        /// Stores 8 bytes per double in rows sorted by channel ID. For 3 channels with embedding 4,
        /// each row is 32 bytes, the total is 96, and the smallest ID starts at offset 0.
        /// </summary>
        private static byte[] SerializeUnmixingVector(NeuronUnit unit)
        {
            int size = unit.Unmixing.Values.First().Length * 8;
            byte[] bytes = new byte[unit.Unmixing.Count * size];

            var unmixingVectors = unit.Unmixing.OrderBy(x => x.Key).Select(x => x.Value).ToList();
            for (int i = 0; i < unmixingVectors.Count; i++)
            {
                Buffer.BlockCopy(unmixingVectors[i], 0, bytes, size * i, size);
            }

            return bytes;
        }

        /// <summary>
        /// Row i is copied from offset i * embedding * 8 and keyed by channelIDs[i]. A missing ID
        /// attribute gives null here and throws on Count, and a duplicate ID throws on Add.
        /// </summary>
        private static Dictionary<int, double[]> DeserializeUnmixingVector(byte[] bytes, List<int> channelIDs, int embedding)
        {
            var unmixingDictionary = new Dictionary<int, double[]>();

            int rowSize = embedding * 8;
            for (int i = 0; i < channelIDs.Count; i++)
            {
                double[] row = new double[embedding];
                Buffer.BlockCopy(bytes, i * rowSize, row, 0, rowSize);

                unmixingDictionary.Add(channelIDs[i], row);
            }

            return unmixingDictionary;
        }

        /// <summary>
        /// Same layout as the unmixing data: rows ordered by channel ID, each as long as the first
        /// array. index always equals i.
        /// </summary>
        private static byte[] SerializeStas(Dictionary<int, double[]> stas)
        {
            int size = stas.Values.First().Length * 8;
            byte[] bytes = new byte[stas.Count * size];

            int index = 0;
            var staArrays = stas.OrderBy(x => x.Key).Select(x => x.Value).ToList();
            for (int i = 0; i < staArrays.Count; i++)
            {
                Buffer.BlockCopy(staArrays[i], 0, bytes, size * index, size);
                index++;
            }

            return bytes;
        }

        /// <summary>
        /// dims[0] is the channel count and dims[1] the samples per channel. channelIds must hold
        /// at least dims[0] entries, sorted to match the row order.
        /// </summary>
        private static Dictionary<int, double[]> DeserializeStas(byte[] bytes, ulong[] dims, List<int> channelIds)
        {
            var stas = new Dictionary<int, double[]>();

            int numChannels = (int)dims[0];
            int samples = (int)dims[1];

            int rowSize = samples * 8;
            for (int i = 0; i < numChannels; i++)
            {
                double[] row = new double[samples];
                Buffer.BlockCopy(bytes, i * rowSize, row, 0, rowSize);

                stas.Add(channelIds[i], row);
            }

            return stas;
        }

        /// <summary>
        /// A raw copy of the doubles in memory byte order, 8 bytes each.
        /// </summary>
        private static byte[] SerializeSourceSignal(double[] source)
        {
            byte[] bytes = new byte[source.Length * 8];
            Buffer.BlockCopy(source, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Expects a length that is a multiple of 8; otherwise the destination is smaller than the
        /// bytes BlockCopy is asked to copy.
        /// </summary>
        private static double[] DeserializeSourceSignal(byte[] bytes)
        {
            double[] data = new double[bytes.Length / 8];
            Buffer.BlockCopy(bytes, 0, data, 0, bytes.Length);
            return data;
        }

        /// <summary>
        /// Three fixed fields (Int64, Double, Int32 = 20 bytes) and then one Double field named
        /// "1".."n" per cutout sample. The count comes from the first peak only, and with no peaks
        /// or no cutout just the three fixed fields remain.
        /// </summary>
        private static async Task<List<Tuple<string, enRawDataType>>> GetSpikeDataType(NeuronUnit unit)
        {
            var dataType = new List<Tuple<string, enRawDataType>>();
            dataType.Add(new Tuple<string, enRawDataType>("Timestamp", enRawDataType.Int64));
            dataType.Add(new Tuple<string, enRawDataType>("PeakAmplitude", enRawDataType.Double));
            dataType.Add(new Tuple<string, enRawDataType>("IncludePeak", enRawDataType.Int32));

            //Figure out cutout samples
            var allPeaks = await unit.Peaks.GetWithCutoutAsync();
            if (allPeaks.Count > 0 && allPeaks[0].Cutout != null && allPeaks[0].Cutout.Length > 0)
            {
                for (int i = 0; i < allPeaks[0].Cutout.Length; i++)
                    dataType.Add(new Tuple<string, enRawDataType>((i + 1).ToString(), enRawDataType.Double));
            }

            return dataType;
        }

        /// <summary>
        /// Peaks are concatenated in list order; each record is 20 + 8 * cutout length bytes.
        /// </summary>
        private static async Task<byte[]> SerializeSpikes(NeuronUnit unit)
        {
            List<SourcePeak> allPeaks = await unit.Peaks.GetWithCutoutAsync();

            List<byte> list = new List<byte>();
            foreach (SourcePeak spike in allPeaks)
            {
                list.AddRange(SerializeSpike(spike));
            }

            return list.ToArray();
        }

        /// <summary>
        /// offset is shared by reference across calls, so each record starts where the previous one
        /// ended. With 40 cutout samples each record is 340 bytes, and peak index 2 starts at byte
        /// 680.
        /// </summary>
        private static List<SourcePeak> DeserializeSpikes(byte[] bytes, int numPeaks, int cutoutSamples)
        {
            List<SourcePeak> peaks = new List<SourcePeak>();

            int offset = 0;
            for (int i = 0; i < numPeaks; i++)
            {
                SourcePeak p = DeserializeSpike(bytes, cutoutSamples, ref offset);
                peaks.Add(p);
            }

            return peaks;
        }

        /// <summary>
        /// Field order and sizes must match GetSpikeDataType. BitConverter uses the machine's byte
        /// order, and IncludePeak is stored as an Int32 of 0 or 1.
        /// </summary>
        private static List<byte> SerializeSpike(SourcePeak peak)
        {
            List<byte> bytes = new List<byte>();

            bytes.AddRange(BitConverter.GetBytes(peak.TimeStamp));
            bytes.AddRange(BitConverter.GetBytes(peak.Amplitude));
            bytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(peak.IncludePeak)));

            if (peak.Cutout != null)
            {
                byte[] cutoutBytes = new byte[peak.Cutout.Length * 8];
                Buffer.BlockCopy(peak.Cutout, 0, cutoutBytes, 0, cutoutBytes.Length);
                bytes.AddRange(cutoutBytes);
            }

            return bytes;
        }

        /// <summary>
        /// Reverses SerializeSpike and advances offset past every field it reads. Any nonzero
        /// IncludePeak value becomes true.
        /// </summary>
        private static SourcePeak DeserializeSpike(byte[] bytes, int cutoutSamples, ref int offset)
        {
            long tick = BitConverter.ToInt64(bytes, offset);
            offset += 8;
            double amplitude = BitConverter.ToDouble(bytes, offset);
            offset += 8;
            // The 4-byte step matches the Int32 written for IncludePeak.
            bool includePeak = Convert.ToBoolean(BitConverter.ToInt32(bytes, offset));
            offset += 4;

            var peak = new SourcePeak(tick, amplitude, includePeak);

            // A cutout is read only when the count is positive; with zero the peak keeps whatever
            // Cutout SourcePeak sets by default.
            if (cutoutSamples > 0)
            {
                double[] cutout = new double[cutoutSamples];
                Buffer.BlockCopy(bytes, offset, cutout, 0, cutoutSamples * 8);
                peak.Cutout = cutout;

                offset += cutoutSamples * 8;
            }

            return peak;
        }

        /// <summary>
        /// The embedding size comes from the first vector of the first unit. The dims order
        /// (embedding, units, channels) matches the column-major matrix bytes: inside each matrix,
        /// one unit's channel column is contiguous.
        /// </summary>
        private static void WriteProjectionMatrix(Writer writer, Hdf5Group dataSource, List<NeuronUnit> units, Frame sensorFrame)
        {
            int embedding = units[0].Unmixing.Values.First().Length;

            var matrices = GetSourceProjectionMatrix(units, sensorFrame, embedding);
            byte[] serialized = SerializeProjectionMatrix(matrices);

            ulong[] dims = { (ulong)embedding, (ulong)matrices[0].ColumnCount, (ulong)matrices[0].RowCount };
            var ds = WriteDataSet(writer, dataSource, projectionMatrixName, 1, enRawDataType.Double, dims, serialized, projectionMatrixID);
            writer.SetAttribute(ds, enRawDataType.String, "Dimensions", "Embedding x Units x Channels");

        }

        /// <summary>
        /// Each matrix takes rows * cols * 8 bytes and matrix j starts at j * size. 1024 channels
        /// and 5 units give 40960 bytes per matrix.
        /// </summary>
        private static byte[] SerializeProjectionMatrix(Matrix<double>[] matrices)
        {
            int size = matrices[0].ColumnCount * matrices[0].RowCount * 8;
            byte[] bytes = new byte[matrices.Length * size];

            for (int j = 0; j < matrices.Length; j++)
            {
                Buffer.BlockCopy(matrices[j].AsColumnMajorArray(), 0, bytes, size * j, size);
            }

            return bytes;
        }

        /// <summary>
        /// Builds one channels-by-units matrix per embedding component, zero where a unit has no
        /// vector for a channel.
        /// </summary>
        private static Matrix<double>[] GetSourceProjectionMatrix(List<NeuronUnit> sortedUnits, Frame referenceFrame, int embedding)
        {
            var matrices = new Matrix<double>[embedding];

            for (int i = 0; i < embedding; i++)
            {
                matrices[i] = DenseMatrix.Create(referenceFrame.Width * referenceFrame.Height, sortedUnits.Count, 0);
                for (int j = 0; j < sortedUnits.Count; j++)
                {
                    foreach (var v in sortedUnits[j].Unmixing)
                    {
                        // Channel IDs are 1-based here and must not exceed Width * Height. A
                        // vector [a, b] for channel 7 of the second unit sets matrices[0][6,1] = a
                        // and matrices[1][6,1] = b.
                        matrices[i][v.Key - 1, j] = v.Value[i];
                    }
                }
            }

            return matrices;
        }

        /// <summary>
        /// A failing group does not stop the loop. Its name and message are added to the report and
        /// its unit is left out.
        /// </summary>
        private ResultTuple ReadUnits(Hdf5Group group, out List<NeuronUnit> units)
        {
            units = new List<NeuronUnit>();

            //Load units in numerical order
            var unitGroups = OrderUnitGroups(group.Groups);

            string failMessage = "";
            bool loadFailed = false;
            foreach (var c in unitGroups)
            {
                if (!c.Attributes.Contains(typeIDName))
                    continue;

                if (!CompareWithGuid(c.Attributes[typeIDName], unitGroupTypeID))
                    continue;

                ResultTuple result = ReadSingleUnitGroup(c, settings, cache, out NeuronUnit unit);
                if (result.IsOK() && unit != null)
                    units.Add(unit);

                if (!result.IsOK())
                {
                    loadFailed = true;
                    failMessage += c.Name + ": " + result.Message + Environment.NewLine;
                }
            }

            if (!loadFailed)
                return ResultTuple.CreateOkTuple();

            return ResultTuple.CreateFailTuple("The following units could not be loaded: " + Environment.NewLine + failMessage);
        }

        /// <summary>
        /// Sorts numerically by the UnitID attribute, so "Unit 10" loads after "Unit 2", which
        /// sorting by name would not do. The attribute must be stored as an int for the cast to
        /// succeed.
        /// </summary>
        private IEnumerable<Hdf5Group> OrderUnitGroups(Hdf5Groups unitGroups)
        {
            return unitGroups.Where(x => x.Attributes.Contains(typeIDName) && CompareWithGuid(x.Attributes[typeIDName], unitGroupTypeID)).OrderBy(x => (int)x.Attributes["UnitID"].Value);
        }

        /// <summary>
        /// Datasets are dispatched by type GUID, and ones with an unknown type are ignored but
        /// still closed. The unit is fully populated even when something is missing, but the caller
        /// keeps it only if all five types were seen.
        /// </summary>
        private static ResultTuple ReadSingleUnitGroup(Hdf5Group group, SettingsCMOSMea settings, DataCache cache, out NeuronUnit unit)
        {
            unit = new NeuronUnit();

            var dictionary = new Dictionary<int, double[]>();
            double[] timeSeries = new double[0];
            long tick = -1;

            var groupFound = new Dictionary<Guid, bool>()
            {
                [unitInfoID] = false,
                [staID] = false,
                [sourceID] = false,
                [peaksID] = false,
                [unmixingID] = false,
            };

            foreach (var ds in group.Datasets)
            {
                if (!ds.Attributes.Contains(typeIDName))
                {
                    ds.Close();
                    continue;
                }

                Guid dTypeID = Guid.Parse((string)ds.Attributes[typeIDName].Value);
                if (dTypeID == unitInfoID)
                {
                    var packet = ds.ReadByteArray();
                    // Defaults to record version 1 when the dataset has no Version attribute.
                    int version = 1;
                    if (ds.Attributes.Exists("Version"))
                        version = Convert.ToInt32(ds.Attributes["Version"].Value);

                    unit.ToObject(packet.Data, version, true);
                }
                else if (dTypeID == staID)
                {
                    ReadStaDataset(ds, unit);
                }
                else if (dTypeID == sourceID)
                {
                    timeSeries = DeserializeSourceSignal(ds.ReadByteArray().Data);
                    // tick stays -1 and timeSeries stays empty if the group has no Source dataset.
                    tick = (long)ds.Attributes["Tick"].Value;
                }
                else if (dTypeID == peaksID)
                {
                    ReadPeaksDataset(ds, unit);
                }
                else if (dTypeID == unmixingID)
                {
                    var packet = ds.ReadByteArray();
                    var dims = ds.FileSpace.Dims;

                    List<int> ids = GetChannelIDsFromDataSet(ds);
                    dictionary = DeserializeUnmixingVector(packet.Data, ids, (int)dims[1]);
                }

                if (groupFound.ContainsKey(dTypeID))
                    groupFound[dTypeID] = true;

                ds.Close();
            }

            // The cache-backed source must replace the default before Set, so the loaded signal
            // goes into the cached source.
            if (cache != null)
                unit.SourceSignal = new CacheSignalSource(cache, unit);

            unit.SourceSignal.Set(timeSeries, tick);

            unit.Unmixing = dictionary;
            // The ROI is built from the unmixing channel keys, so a unit without an Unmixing
            // dataset gets an empty ROI.
            unit.Roi = ConvertChannelIDsToRoi(dictionary.Keys, settings);

            return CreateImportResult(groupFound);
        }

        /// <summary>
        /// Lists the missing datasets in dictionary order; a group missing STAs and peaks reports
        /// "... group(s): RoiSTAs Peaks".
        /// </summary>
        private static ResultTuple CreateImportResult(Dictionary<Guid, bool> groupsFound)
        {
            //All found?
            if (groupsFound.Values.All(x => x))
                return ResultTuple.CreateOkTuple();

            string message = "Load failed because of these missing group(s):";

            //Find missing groups
            foreach (var found in groupsFound)
            {
                if (found.Value)
                    continue;

                if (found.Key == unitInfoID)
                    message += " Unit Info";
                else if (found.Key == staID)
                    message += " RoiSTAs";
                else if (found.Key == sourceID)
                    message += " Source";
                else if (found.Key == peaksID)
                    message += " Peaks";
                else if (found.Key == unmixingID)
                    message += " Unmixing";
            }

            return ResultTuple.CreateFailTuple(message);
        }

        /// <summary>
        /// The sorted channel IDs line up with rows written in ascending ID order. Tick and the
        /// intervals must be Int64 attributes for the unboxing casts.
        /// </summary>
        private static void ReadStaDataset(Hdf5Dataset dataSet, NeuronUnit unit)
        {
            var packet = dataSet.ReadByteArray();
            var dims = dataSet.FileSpace.Dims;
            var channels = GetChannelIDsFromDataSet(dataSet);
            var sta = DeserializeStas(packet.Data, dims, channels);

            long tick = (long)dataSet.Attributes["Tick"].Value;
            long pre = (long)dataSet.Attributes["PreInterval"].Value;
            long post = (long)dataSet.Attributes["PostInterval"].Value;
            unit.STA.Set(sta, pre, post, tick);
        }

        /// <summary>
        /// The peak count is taken from the dataset dimension and the record size from the
        /// CutoutSamples attribute; both must agree with the written bytes.
        /// </summary>
        private static void ReadPeaksDataset(Hdf5Dataset dataSet, NeuronUnit unit)
        {
            var packet = dataSet.ReadByteArray();
            var dims = dataSet.FileSpace.Dims;
            int cutoutSamples = GetCutoutSamples(dataSet);
            var peaks = DeserializeSpikes(packet.Data, (int)dims[0], cutoutSamples);

            long tick = (long)dataSet.Attributes["Tick"].Value;
            unit.Peaks.Set(peaks, tick, false);
        }

        /// <summary>
        /// The sensor grid coordinates are shifted down by one before becoming ROI points.
        /// </summary>
        private static SpatialRoi ConvertChannelIDsToRoi(IEnumerable<int> channelIDs, SettingsCMOSMea settings)
        {
            var roi = channelIDs.Select(x => settings.GetSensorInfo(x)).Select(x => new Point2(x.GridX - 1, x.GridY - 1));
            return new SpatialRoi(roi);
        }


        /// <summary>
        /// Returns null when the attribute is absent. Tokens that are not integers, such as empty
        /// strings from repeated spaces, are dropped, and sorting restores the ascending order the
        /// rows were written in.
        /// </summary>
        private static List<int> GetChannelIDsFromDataSet(Hdf5Dataset dataSet)
        {
            if (!dataSet.Attributes.Contains(channelIDAttribute))
                return null;

            string[] chs = ((string)dataSet.Attributes[channelIDAttribute].Value).Split(' ');
            List<int> converted = new List<int>();
            foreach (var c in chs)
            {
                if (int.TryParse(c, out int i))
                    converted.Add(i);
            }

            converted.Sort();

            return converted;
        }

        /// <summary>
        /// The attribute must be stored as an Int32; otherwise the unboxing cast throws.
        /// </summary>
        private static int GetCutoutSamples(Hdf5Dataset dataSet)
        {
            return (int)dataSet.Attributes["CutoutSamples"].Value;
        }
    }
}
