/*
 * Saves the NetworkExplorer tool's settings and result buffers into an HDF5 data source group and
 * loads them back into a shared DataIO. Export writes a versioned source group holding the From/To
 * range and six settings blocks. It then adds optional datasets: one per unit and ROI for
 * triggered averages, one per unit for spikes plus a single spike meta dataset, one per unit for
 * standard deviations, and one network dataset. Import reads the range, loads the settings through
 * ImportTemplate, and then scans the group's datasets, telling them apart by their type attribute.
 * The template pair handles settings only.
 */
using Branelor.CMOS.Base;
using Branelor.CMOS.FileIO;
using Branelor.CMOS.Tools.FootprintAnalyzer;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Branelor.CMOS.NetworkExplorer
{
    /// <summary>
    /// In/Export of NetworkExplorer tool.
    /// </summary>
    public class NetworkExplorerHdf5IO : BaseToolHdf5IO
    {
        /// <summary>
        /// Version stored in the source group meta by both Export and ExportTemplate.
        /// </summary>
        static int dataSourceGroupVersion = 3;
        /// <summary>
        /// Version written on every triggered-average dataset; ReadStaBuffer reads RoiID only from
        /// version 2 and Unit/Exponent only from version 3, so older files still load.
        /// </summary>
        static int versionStaBuffer = 3;
        public static string StaType = "TriggeredAverage";
        /// <summary>
        /// Type ID stamped on each triggered-average dataset; ReadStaBuffer picks out exactly the
        /// datasets that carry it.
        /// </summary>
        public static Guid StaTypeID = new Guid("442B7514-FE3A-4C66-8AE9-4F249EF48F2F");

        /// <summary>
        /// Data of the tool which gets imported and exported.
        /// </summary>
        public class DataIO : IToolDataIO
        {
            public SettingsNetworkExplorerCollection Settings { get; set; }
            public DataBufferSta StaBuffer { get; set; }
            /// <summary>
            /// Keyed by unit ID: the writer matches keys against UnitInfo.ID and the reader adds
            /// entries under the stored SourceID.
            /// </summary>
            public Dictionary<int, DataBufferSpike> StaSpikeBuffer { get; set; }
            /// <summary>
            /// Keyed by unit ID like StaSpikeBuffer; the reader adds one entry per stored dataset
            /// with Dictionary.Add, so a repeated SourceID throws.
            /// </summary>
            public Dictionary<int, StaStdDev> StaStdDevs { get; set; }
            /// <summary>
            /// Sets which units get spike datasets and supplies SourceID/SensorID/SourceLabel
            /// attributes; it must be non-null whenever StaSpikeBuffer or StaStdDevs is exported.
            /// </summary>
            public List<UnitInfo> UnitInfos { get; set; }
            public DataBufferNetwork NetworkBuffer { get; set; }

            /// <summary>
            /// Sample range written into the group meta on export and restored from it on import.
            /// </summary>
            public long From { get; set; }
            public long To { get; set; }

            public Boolean HasError { get; set; }
            public string ErrorMessage { get; set; }

            public DataIO()
            {
                // Only Settings is created here, so settings export/import always work; buffers
                // stay null until assigned, and Export skips the null ones.
                Settings = new SettingsNetworkExplorerCollection();
                HasError = false;
            }
        }

        /// <summary>
        /// Shared with the caller: export reads from it and import fills it in place.
        /// </summary>
        DataIO dataIO;

        public NetworkExplorerHdf5IO(Identifier id, DataIO dataIO) : base(id)
        {
            this.dataIO = dataIO;
        }

        /// <summary>
        /// Creates the specified custom data source group in the h5 file.
        /// </summary>
        /// <param name="writer">Hdf5 writer</param>
        public override void Export(Writer writer)
        {
            var meta = CreateDataSourceMeta(dataSourceGroupVersion, dataIO.From, dataIO.To);
            // The group is keyed by the identifier passed to the constructor.
            var dataSource = writer.AddSourceGroup(id, meta);

            // MapCreatorFootprint and MapCreatorStaMovie share one settings type; on read they are
            // told apart by their instance name.
            WriteSettings(writer, dataSource, dataIO.Settings.NetworkExplorer);
            WriteSettings(writer, dataSource, dataIO.Settings.StaCreator);
            WriteSettings(writer, dataSource, dataIO.Settings.MapCreatorFootprint);
            WriteSettings(writer, dataSource, dataIO.Settings.MapCreatorStaMovie);
            WriteSettings(writer, dataSource, dataIO.Settings.VideoCreator);
            WriteSettings(writer, dataSource, dataIO.Settings.FootprintAnalyzer);

            // Triggered averages are written only when at least one unit is present.
            if (dataIO.StaBuffer != null &&  dataIO.StaBuffer.Keys.Count > 0)
            {
                WriteStaBuffer(writer, dataSource);
            }
            // Runs whenever the dictionary is non-null, even if empty, so the spike meta dataset
            // is still written.
            if (dataIO.StaSpikeBuffer != null)
            {
                WriteStaSpikeBuffer(writer, dataSource);
            }
            if (dataIO.StaStdDevs != null)
            {
                WriteStaStdDevBuffer(writer, dataSource);
            }
            if (dataIO.NetworkBuffer != null && dataIO.NetworkBuffer.Keys.Count > 0)
            {
                WriteNetworkBuffer(writer, dataSource);
            }
        }

        /// <summary>
        /// Creates the specified custom data source group in the h5 file.
        /// </summary>
        /// <param name="writer">Hdf5 writer</param>
        public override void ExportTemplate(Writer writer)
        {
            // Same group and settings as Export, but no data buffers, so a template carries
            // configuration only.
            var meta = CreateDataSourceMeta(dataSourceGroupVersion, dataIO.From, dataIO.To);
            var dataSource = writer.AddSourceGroup(id, meta);

            WriteSettings(writer, dataSource, dataIO.Settings.NetworkExplorer);
            WriteSettings(writer, dataSource, dataIO.Settings.StaCreator);
            WriteSettings(writer, dataSource, dataIO.Settings.MapCreatorFootprint);
            WriteSettings(writer, dataSource, dataIO.Settings.MapCreatorStaMovie);
            WriteSettings(writer, dataSource, dataIO.Settings.VideoCreator);
            WriteSettings(writer, dataSource, dataIO.Settings.FootprintAnalyzer);
        }

        /// <summary>
        /// Imports the StaBuffer from the specified custom data source group. The import is done directly in the DataBufferSta
        /// </summary>
        /// <param name="group">Data source group of the tool.</param>
        public override void Import(Hdf5Group group)
        {
            var meta = new DataSourceMeta();
            meta.Read(group);

            // Settings are loaded first, then each buffer reader scans the same dataset list for
            // its own type ID.
            ImportTemplate(group);
            ReadStaBuffer(group);
            ReadStaSpikeBuffer(group);
            ReadStaStdDevBuffer(group);
            ReadNetworkBuffer(group);

            // The range is copied into StaBuffer as well, so StaBuffer must be non-null before
            // Import is called.
            dataIO.From = meta.From;
            dataIO.To = meta.To;
            dataIO.StaBuffer.From = meta.From;
            dataIO.StaBuffer.To = meta.To;
        }

        /// <summary>
        /// Imports the settings from the specified custom data source group.
        /// </summary>
        /// <param name="group">Data source group of the tool.</param>
        public override void ImportTemplate(Hdf5Group group)
        {
            var meta = new DataSourceMeta();
            meta.Read(group);
            TryReadSettings(group, dataIO.Settings.NetworkExplorer);
            TryReadSettings(group, dataIO.Settings.StaCreator);
            // Picks the map-creator entry whose instance name contains "Footprint", e.g. an
            // instance "MapCreator Footprint" goes to the footprint settings and one containing
            // "Sta" goes to the movie settings.
            TryReadSettings(group, dataIO.Settings.MapCreatorFootprint, i => i.TypeID.Equals(GuiTools.SettingsMapCreator.TypeID) && i.Instance.Contains("Footprint"));
            TryReadSettings(group, dataIO.Settings.MapCreatorStaMovie, i => i.TypeID.Equals(GuiTools.SettingsMapCreator.TypeID) && i.Instance.Contains("Sta"));
            TryReadSettings(group, dataIO.Settings.VideoCreator);
            TryReadSettings(group, dataIO.Settings.FootprintAnalyzer);
        }

        /// <summary>
        /// Create one dataset per roi.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="dataSource"></param>
        void WriteStaBuffer(Writer writer, Hdf5Group dataSource)
        {
            // One identifier object is reused; Instance and InstanceID are overwritten for every
            // dataset written.
            var ident = new Identifier
            {
                Instance = "",
                InstanceID = Guid.NewGuid(),
                Type = StaType,
                TypeID = StaTypeID
            };

            // Outer key is the unit, inner key j is the ROI ID, so each unit-ROI pair becomes its
            // own dataset.
            foreach (var key in dataIO.StaBuffer.Keys)
            {
                foreach (var j in dataIO.StaBuffer.Get(key).Keys)
                {
                    var unitInfo = dataIO.StaBuffer.GetStaUnitInfo(key);
                    // Example: a unit labelled "U5" with ROI 2 gives the instance name "U5 Roi 2".
                    ident.Instance = unitInfo.Label + " Roi" + " " + j.ToString();
                    ident.InstanceID = Guid.NewGuid();

                    var dataset = writer.WriteCustomDataset(dataSource, ident, versionStaBuffer,
                        dataIO.StaBuffer.GetH5DataType(),
                        dataIO.StaBuffer.GetDimension(key, j), dataIO.StaBuffer.ToArray(key, j));
                    // These attributes are read back one by one in ReadStaBuffer, so their names
                    // must stay in step with it.
                    writer.SetAttribute(dataset, enRawDataType.INT32, "SourceID", unitInfo.ID);
                    writer.SetAttribute(dataset, enRawDataType.INT32, "SensorID", unitInfo.SensorID);
                    writer.SetAttribute(dataset, enRawDataType.STRING, "SourceLabel", unitInfo.Label);
                    writer.SetAttribute(dataset, enRawDataType.INT32, "Sweeps", dataIO.StaBuffer.GetN(key));
                    writer.SetAttribute(dataset, enRawDataType.INT32, "RoiID", j);
                    
                    // Unit and exponent are written as constants, not taken from the buffer.
                    writer.SetAttribute(dataset, enRawDataType.STRING, "Unit", enUnit.Microvolt.ToString());
                    writer.SetAttribute(dataset, enRawDataType.INT32, "Exponent", -9);
                    // Block meta is written onto the dataset and restored by DataBlockMeta.Read on
                    // import.
                    dataIO.StaBuffer.Get(key)[j].Meta.Write(dataset);
                }
            }
        }

        void ReadStaBuffer(Hdf5Group group)
        {
            foreach (var dset in group.Datasets)
            {
                if(HasCorrectTypeAttribute(dset, StaTypeID))
                {
                    // The stored version decides which attributes exist on the dataset.
                    var version = (int)dset.Attributes["Version"].Value;
                    var sourceID = (Int32)dset.Attributes["SourceID"].Value;
                    var sensorID = (Int32)dset.Attributes["SensorID"].Value;
                    var sourceLabel = (string)dset.Attributes["SourceLabel"].Value;
                    var sweeps = (int) dset.Attributes["Sweeps"].Value;
                    // Version 1 datasets have no RoiID attribute, so ROI 1 is assumed.
                    int roiID = 1;
                    if (version >= 2)
                    {
                        roiID = (Int32)dset.Attributes["RoiID"].Value;
                    }
                    // Files before version 3 have no Unit/Exponent attributes, so microvolt with
                    // exponent -9 is the default.
                    Unit unit = new Unit(enUnit.Microvolt, -9);
                    if (version >= 3)
                    {
                        var enumunit = (enUnit)Enum.Parse(typeof(enUnit), ((string)(dset.Attributes["Unit"].Value)));
                        var exponent = (int)(dset.Attributes["Exponent"].Value);
                        unit = new Unit(enumunit, exponent);
                    }

                    var dims = dset.FileSpace.Dims.Select(x => (int)x).ToArray();
                    var binary = dset.ReadByteArray();
                    // The raw bytes are reinterpreted as doubles, 8 bytes each; e.g. 800 bytes
                    // give 100 values. A length that is not a multiple of 8 overruns the
                    // destination, and BlockCopy throws.
                    var data = new double[binary.Data.Length / 8];
                    Buffer.BlockCopy(binary.Data, 0, data, 0, binary.Data.Length);
                    var meta = new DataBlockMeta();
                    meta.Read(dset);
                    DataBlock<double> db = new DataBlock<double>(data, dims, meta);
                    var unit_info = new UnitInfo(sourceID, sensorID, sourceLabel, true);
                    // Stored under the unit ID with its ROI, data block and sweep count,
                    // rebuilding the structure that WriteStaBuffer walked.
                    dataIO.StaBuffer.Add(unit_info.ID, unit_info, roiID, db, sweeps);
                }
            }
        }

        void WriteStaSpikeBuffer(Writer writer, Hdf5Group dataSource)
        {
            // Spike meta is gathered for every listed unit found in the buffer, including units
            // with zero spikes, and written once as a shared dataset.
            Dictionary<int, InfoSpike> metaDict = new Dictionary<int, InfoSpike>();
            // Only units in UnitInfos are written; buffer entries without a matching UnitInfo are
            // dropped.
            foreach(UnitInfo unitInfo in dataIO.UnitInfos)
            {
                if (dataIO.StaSpikeBuffer.ContainsKey(unitInfo.ID))
                {
                    metaDict.Add(unitInfo.ID, dataIO.StaSpikeBuffer[unitInfo.ID].Meta);
                }
                // A spike dataset is created only when the unit has spikes; its meta still goes
                // into metaDict above.
                if (dataIO.StaSpikeBuffer.ContainsKey(unitInfo.ID) && dataIO.StaSpikeBuffer[unitInfo.ID].Count > 0)
                {
                    // One-dimensional dataset with one record per spike.
                    ulong[] dim = new ulong[1] { (ulong)dataIO.StaSpikeBuffer[unitInfo.ID].Count };
                    var hps = writer.WriteCustomDataset(dataSource, dataIO.StaSpikeBuffer[unitInfo.ID].ID, 1,
                    dataIO.StaSpikeBuffer[unitInfo.ID].Meta.GetSpikeDataType(), dim,
                    dataIO.StaSpikeBuffer[unitInfo.ID].ToArray());
                    writer.SetAttribute(hps, enRawDataType.INT32, "SourceID", unitInfo.ID);
                    writer.SetAttribute(hps, enRawDataType.INT32, "SensorID", unitInfo.SensorID);
                    writer.SetAttribute(hps, enRawDataType.STRING, "SourceLabel", unitInfo.Label);
                }
            }
            // Reloaded by ReadStaSpikeBuffer through its spike-entity-meta type ID.
            dataSource.WriteMetaDataset(metaDict);
        }

        void ReadStaSpikeBuffer(Hdf5Group group)
        {
            Dictionary<int, InfoSpike> metaDict = new Dictionary<int, InfoSpike>();
            foreach (var dset in group.Datasets)
            {
                if(HasCorrectTypeAttribute(dset, DataBufferSpike.TypeID))
                {
                    var version = (int)dset.Attributes["Version"].Value;
                    var sourceID = (Int32)dset.Attributes["SourceID"].Value;
                    var sensorID = (Int32)dset.Attributes["SensorID"].Value;
                    var sourceLabel = (string)dset.Attributes["SourceLabel"].Value;

                    Identifier ident = new Identifier();
                    // The identifier is read from the group, not from the dataset.
                    ident.Read(group);

                    DataBufferSpike spikes = new DataBufferSpike(ident, sourceLabel + " Spikes");
                    var binary = dset.ReadByteArray();
                    // The record size is taken from the dataset's stored type so the bytes split
                    // into spikes correctly.
                    spikes.ToData(binary.Data, dset.DataType.Size);
                    dataIO.StaSpikeBuffer.Add(sourceID, spikes);
                }
                // The shared meta dataset can appear anywhere in the dataset list, so it is only
                // captured here.
                if (HasCorrectTypeAttribute(dset, BaseH5IO.TypeIDSpikeEntityMeta))
                {
                    metaDict = dset.ReadSpikeMetaDataset();
                }
            }
            // Meta is applied after the whole scan, because the meta dataset may come before or
            // after the spike datasets; units without an entry keep their default meta.
            foreach (var id in dataIO.StaSpikeBuffer.Keys)
            {
                if (metaDict.ContainsKey(id))
                {
                    dataIO.StaSpikeBuffer[id].Meta = metaDict[id];
                }
            }
        }

        void WriteStaStdDevBuffer(Writer writer, Hdf5Group dataSource)
        {
            // One dataset per unit ID; the unit is written with a fixed microvolt/-9 unit.
            foreach(int id in dataIO.StaStdDevs.Keys)
            {
                var stddev = dataIO.StaStdDevs[id];

                var dset = writer.WriteCustomDataset(dataSource, stddev.ID, 1, stddev.GetHdf5Type(), stddev.GetDimension(), stddev.ToArray());
                writer.SetAttribute(dset, enRawDataType.STRING, "Unit", enUnit.Microvolt.ToString());
                writer.SetAttribute(dset, enRawDataType.INT32, "Exponent", -9);
                // Source attributes are added only when a UnitInfo has the same ID;
                // ReadStaStdDevBuffer reads them without checks.
                foreach(UnitInfo unitInfo in dataIO.UnitInfos)
                {
                    if (unitInfo.ID == id)
                    {
                        writer.SetAttribute(dset, enRawDataType.INT32, "SourceID", unitInfo.ID);
                        writer.SetAttribute(dset, enRawDataType.INT32, "SensorID", unitInfo.SensorID);
                        writer.SetAttribute(dset, enRawDataType.STRING, "SourceLabel", unitInfo.Label);
                        break;
                    }
                }

            }
        }

        void ReadStaStdDevBuffer(Hdf5Group group)
        {

            foreach (var dset in group.Datasets)
            {
                if(HasCorrectTypeAttribute(dset, StaStdDev.TypeID))
                {
                    var version = (int)dset.Attributes["Version"].Value;
                    var sourceID = (Int32)dset.Attributes["SourceID"].Value;
                    var sensorID = (Int32)dset.Attributes["SensorID"].Value;
                    var sourceLabel = (string)dset.Attributes["SourceLabel"].Value;
                    Identifier ident = new Identifier();
                    ident.Read(group);
                    // Starts from an empty dictionary that ToData fills from the stored bytes.
                    var stddev = new StaStdDev(ident, sourceLabel + "StdDev", new Dictionary<int, double>());

                    var binary = dset.ReadByteArray();
                    stddev.ToData(binary.Data);

                    // StaStdDevs must be non-null whenever the file holds such a dataset.
                    dataIO.StaStdDevs.Add(sourceID, stddev);
                }
            }
        }

        void WriteNetworkBuffer(Writer writer, Hdf5Group dataSource)
        {
            // A single dataset holds the whole network buffer, with version 1.
            var dset = writer.WriteCustomDataset(dataSource, dataIO.NetworkBuffer.ID, 1,
                dataIO.NetworkBuffer.GetHdf5Type(), dataIO.NetworkBuffer.GetDimension(), dataIO.NetworkBuffer.ToArray());
        }

        void ReadNetworkBuffer(Hdf5Group group)
        {
            foreach (var dset in group.Datasets)
            {
                if (HasCorrectTypeAttribute(dset, DataBufferNetwork.TypeID))
                {
                    Identifier ident = new Identifier();
                    ident.Read(group);
                    var binary = dset.ReadByteArray();
                    // Loads into the existing NetworkBuffer, which must be non-null when the file
                    // holds a network dataset.
                    dataIO.NetworkBuffer.ToData(binary.Data);
                }
            }
        }
    }
}
