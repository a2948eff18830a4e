/*
 * Moves spike explorer data between an in-memory DataIO holder and HDF5 groups. Export adds a
 * source group with From/To metadata, writes the four settings objects, and writes the spike
 * buffer with its metadata when a buffer is attached. ExportTemplate writes the same group and
 * settings without spikes. Import and ImportTemplate read back into the same DataIO: settings
 * first, then spike data and metadata, and finally From and To onto both the DataIO and its
 * buffer. The DataIO given to the constructor is shared state that every call reads or fills, so
 * callers find the results there.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.CMOS.Base;
using Branelor.CMOS.FileIO;
using Branelor.CMOS.GuiTools;
using Branelor.CMOS.Tools;
using Branelor.DataStream;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.SpikeExplorer
{
    public class SpikeExplorerHdf5IO : BaseToolHdf5IO
    {
        /// <summary>
        /// Starts with a fresh settings collection and no error. SpikeBuffer stays null until a
        /// caller assigns it.
        /// </summary>
        public class DataIO : IToolDataIO
        {
            public SettingsSpikeExplorerCollection Settings { get; set; }
            public DataBufferSpike SpikeBuffer { get; set; }
            public long From { get; set; }
            public long To { get; set; }
            public bool HasError { get; set; }
            public string ErrorMessage { get; set; }
            public DataIO()
            {
                Settings = new SettingsSpikeExplorerCollection();
                HasError = false;
            }
        }

        /// <summary>
        /// The group version passed into the source group's metadata on every export.
        /// </summary>
        private static int dataSourceGroupVersion = 1;
        private DataIO dataIO;

        public SpikeExplorerHdf5IO(Identifier id, DataIO dataIO)
            : base(id)
        {
            this.dataIO = dataIO;
        }

        public override void Export(Writer writer)
        {
            var dataSourceMeta = CreateDataSourceMeta(dataSourceGroupVersion, dataIO.From, dataIO.To);
            var dataSource = writer.AddSourceGroup(id, dataSourceMeta);
            base.WriteSettings(writer, dataSource, dataIO.Settings.SpikeExplorer);
            base.WriteSettings(writer, dataSource, dataIO.Settings.SpikeDetector);
            base.WriteSettings(writer, dataSource, dataIO.Settings.MapCreator);
            base.WriteSettings(writer, dataSource, dataIO.Settings.SpikePeakActivity);
            // Spike data is written only when a buffer is attached; otherwise the group holds
            // settings alone.
            if (dataIO.SpikeBuffer != null)
            {
                WriteSpikeBuffer(writer, dataSource, dataIO);
            }
        }
        public override void ExportTemplate(Writer writer)
        {
            var dataSourceMeta = CreateDataSourceMeta(dataSourceGroupVersion, dataIO.From, dataIO.To);
            var dataSource = writer.AddSourceGroup(id, dataSourceMeta);
            base.WriteSettings(writer, dataSource, dataIO.Settings.SpikeExplorer);
            base.WriteSettings(writer, dataSource, dataIO.Settings.SpikeDetector);
            base.WriteSettings(writer, dataSource, dataIO.Settings.MapCreator);
            base.WriteSettings(writer, dataSource, dataIO.Settings.SpikePeakActivity);
        }

        /// <summary>
        /// Expects dataIO.SpikeBuffer to be assigned beforehand, because the buffer is filled in
        /// place and then given the From and To read from the group's metadata.
        /// </summary>
        public override void Import(Hdf5Group group)
        {
            var meta = new DataSourceMeta();
            meta.Read(group);
            ImportTemplate(group);
            ReadSpikeBuffer(group, dataIO.SpikeBuffer);
            dataIO.From = meta.From;
            dataIO.To = meta.To;
            dataIO.SpikeBuffer.From = meta.From;
            dataIO.SpikeBuffer.To = meta.To;
        }
        public override void ImportTemplate(Hdf5Group group)
        {
            var meta = new DataSourceMeta();
            meta.Read(group);
            // Each settings object in the shared collection is filled in place from the group.
            TryReadSettings(group, dataIO.Settings.SpikeExplorer);
            TryReadSettings(group, dataIO.Settings.MapCreator);
            TryReadSettings(group, dataIO.Settings.SpikeDetector);
            TryReadSettings(group, dataIO.Settings.SpikePeakActivity);
        }

        private static void WriteSpikeBuffer(Writer writer, Hdf5Group dataSource, DataIO info)
        {
            // The metadata is stored as a dictionary with the buffer's meta ID as its single key.
            // The spike dataset is written only when the buffer holds at least one spike, so an
            // empty buffer leaves metadata without a data set.
            var meta = new Dictionary<int, InfoSpike>();
            meta.Add(info.SpikeBuffer.Meta.ID, info.SpikeBuffer.Meta);
            dataSource.WriteMetaDataset(meta);
            if (info.SpikeBuffer.Count > 0)
            {
                // A one-dimensional dataset of length Count, whose element type comes from the
                // spike metadata.
                ulong[] dimLength = { (ulong)info.SpikeBuffer.Count };
                writer.WriteCustomDataset(dataSource, info.SpikeBuffer.ID, 1, info.SpikeBuffer.Meta.GetSpikeDataType(), dimLength, info.SpikeBuffer.ToArray());
            }
        }
        /// <summary>
        /// Scans every dataset in the group and sorts them by type attribute. Each spike-data
        /// dataset is passed to buffer.ToData along with its element size. When more than one
        /// metadata dataset matches, the last one read replaces the earlier ones.
        /// </summary>
        private void ReadSpikeBuffer(Hdf5Group group, DataBufferSpike buffer)
        {
            Dictionary<int,InfoSpike> metalist = new Dictionary<int, InfoSpike>();
            foreach (var item in group.Datasets)
            {
                if (HasCorrectTypeAttribute(item, DataBufferSpike.TypeID))
                {
                    var result = item.ReadByteArray();
                    buffer.ToData(result.Data, item.DataType.Size);
                }
                if (HasCorrectTypeAttribute(item, BaseH5IO.TypeIDSpikeEntityMeta))
                {
                    metalist = item.ReadSpikeMetaDataset();
                }
            }
            // Only the first metadata entry is taken. When no metadata dataset was found,
            // buffer.Meta stays unchanged.
            if (metalist.Count > 0)
            {
                buffer.Meta = metalist.Values.First();
            }
        }
    }
}
