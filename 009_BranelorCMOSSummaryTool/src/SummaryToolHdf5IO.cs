/*
 * Writes and reads this tool's HDF5 source group: a meta record with a version and the segment
 * bounds, three settings blocks and, in a full export, the spike buffer as a meta dataset plus a
 * data dataset. Each instance works on a DataIO that the caller fills with its live settings and
 * buffer, so an import writes straight into the tool's objects. Import first reads the template
 * part, then the spikes, and then copies the group's bounds onto both the DataIO and the buffer.
 */
using Branelor.CMOS.FileIO;
using Branelor.Hdf5.FileIO;
using Branelor.DataStream;
using Branelor.CMOS.Base;
using System;
using System.Collections.Generic;
using Branelor.Hdf5;

namespace Branelor.CMOS.SummaryTool
{
    public class SummaryToolHdf5IO : BaseToolHdf5IO
    {
        /// <summary>
        /// Written into the meta of every exported group, full or template.
        /// </summary>
        private static Int32 dataSourceGroupVersion = 1;

        private DataIO dataIO;

        public SummaryToolHdf5IO(Identifier id, DataIO dataIO) : 
            base(id)
        {
            this.dataIO = dataIO;
        }

        //******************************************************************************
        public override void Export(Writer writer)
        {
            var dataSourceMeta = CreateDataSourceMeta(SummaryToolHdf5IO.dataSourceGroupVersion, 
                                                      this.dataIO.From, 
                                                      this.dataIO.To);

            var dataSource = writer.AddSourceGroup(this.id, dataSourceMeta);

            WriteSettings(writer, dataSource, dataIO.Settings.SummaryToolSettings);
            WriteSettings(writer, dataSource, dataIO.Settings.SpikeDetectorSettings);
            WriteSettings(writer, dataSource, dataIO.Settings.MapCreatorSettings);

            // A DataIO without a buffer produces the same group as ExportTemplate.
            if (this.dataIO.SpikeBuffer != null)
                WriteSpikeBuffer(writer, dataSource, this.dataIO);

        }

        public override void ExportTemplate(Writer writer)
        {
            var dataSourceMeta = CreateDataSourceMeta(SummaryToolHdf5IO.dataSourceGroupVersion,
                                                      this.dataIO.From,
                                                      this.dataIO.To);

            var dataSource = writer.AddSourceGroup(this.id, dataSourceMeta);

            WriteSettings(writer, dataSource, dataIO.Settings.SummaryToolSettings);
            WriteSettings(writer, dataSource, dataIO.Settings.SpikeDetectorSettings);
            WriteSettings(writer, dataSource, dataIO.Settings.MapCreatorSettings);
        }

        public override void Import(Hdf5Group group)
        {
            var dataSourceMeta = new DataSourceMeta();
            dataSourceMeta.Read(group);

            // The settings part is shared with ImportTemplate, so both read the same three blocks.
            this.ImportTemplate(group);

            this.ReadSpikeBuffer(group, this.dataIO.SpikeBuffer);

            // The bounds stored in the group replace the DataIO's bounds and the buffer's range.
            this.dataIO.From = dataSourceMeta.From;
            this.dataIO.To = dataSourceMeta.To;

            this.dataIO.SpikeBuffer.From = dataSourceMeta.From;
            this.dataIO.SpikeBuffer.To = dataSourceMeta.To;
        }

        public override void ImportTemplate(Hdf5Group group)
        {
            var dataSourceMeta = new DataSourceMeta();
            dataSourceMeta.Read(group);

            this.TryReadSettings(group, dataIO.Settings.SummaryToolSettings);
            this.TryReadSettings(group, dataIO.Settings.SpikeDetectorSettings);
            this.TryReadSettings(group, dataIO.Settings.MapCreatorSettings);
        }

        //******************************************************************************
        private static void WriteSpikeBuffer(Writer writer, Hdf5Group dataSource, DataIO info)
        {
            var metaDatalist = new Dictionary<Int32, InfoSpike>();
            // The meta dataset is written even for an empty buffer. The data dataset is added only
            // when there are spikes, so a buffer with a count of 0 leaves just the meta.
            metaDatalist.Add(info.SpikeBuffer.Meta.ID, info.SpikeBuffer.Meta);

            dataSource.WriteMetaDataset(metaDatalist);

            if (info.SpikeBuffer.Count > 0)
            {
                // A one-dimensional dataset of Count records, each of the spike data type that the
                // buffer's meta reports.
                var dimensions = new UInt64[] { (UInt64)info.SpikeBuffer.Count };

                writer.WriteCustomDataset(dataSource,
                                          info.SpikeBuffer.ID,
                                          1,
                                          info.SpikeBuffer.Meta.GetSpikeDataType(),
                                          dimensions,
                                          info.SpikeBuffer.ToArray());
            }
        }

        /// <summary>
        /// Every dataset tagged with the spike type ID is decoded into the same buffer. Each
        /// dataset's data-type size is passed as the record size.
        /// </summary>
        private void ReadSpikeBuffer(Hdf5Group group, DataBufferSpike buffer)
        {
            foreach (var dataset in group.Datasets)
            {
                if (this.HasCorrectTypeAttribute(dataset, DataBufferSpike.TypeID))
                {
                    var packet = dataset.ReadByteArray();
                    buffer.ToData(packet.Data, dataset.DataType.Size);
                }
            }
        }

        //******************************************************************************
        public class DataIO : IToolDataIO
        {
            public SettingsSummaryToolCollection Settings { get; set; }
            public DataBufferSpike SpikeBuffer { get; set; }
            public Int64 From { get; set; }
            public Int64 To { get; set; }
            
            public bool HasError { get; set; }
            public string ErrorMessage { get; set; }

            public DataIO()
            {
                this.Settings = new SettingsSummaryToolCollection();
                this.HasError = false;
            }
        }
    }
}
