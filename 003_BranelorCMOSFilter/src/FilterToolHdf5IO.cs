/*
 * Writes a filter tool's settings and pipeline into an HDF5 source group, and reads them back into
 * the objects that a DataIO references. Export writes the source meta with the From/To range, then
 * the settings, then the pipeline. Import reads the same parts back and updates the DataIO in
 * place. The template variants run the same code.
 */
using Branelor.CMOS.Base;
using Branelor.CMOS.FileIO;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.Filter
{
    public class FilterToolHdf5IO : BaseToolHdf5IO
    {
        private static int dataSourceGroupVersion = 1;

        private DataIO dataIO;

        public FilterToolHdf5IO(Identifier id, DataIO dataIO) : base(id)
        {
            this.dataIO = dataIO;
        }

        public override void Export(Writer writer)
        {
            var meta = CreateDataSourceMeta(dataSourceGroupVersion, dataIO.From, dataIO.To);
            var sourceGroup = writer.AddSourceGroup(id, meta);
            WriteSettings(writer, sourceGroup, dataIO.SettingsFilterTool);
            // An empty pipeline writes no subgroup; the clear step in ReadPipeModel then restores
            // it as empty.
            if (dataIO.PipeModel.PipeData.Count > 0)
            {
                dataIO.PipeModel.SaveH5(writer, sourceGroup);
            }
        }

        public override void ExportTemplate(Writer writer)
        {
            Export(writer);
        }

        public override void Import(Hdf5Group group)
        {
            var meta = new DataSourceMeta();
            meta.Read(group);
            TryReadSettings(group, dataIO.SettingsFilterTool);
            ReadPipeModel(group, dataIO.PipeModel);
            dataIO.From = meta.From;
            dataIO.To = meta.To;
            dataIO.HasError = false;
        }

        public override void ImportTemplate(Hdf5Group group)
        {
            Import(group);
        }

        private void ReadPipeModel(Hdf5Group group, PipeModel pipeModel)
        {
            var id = new Identifier();
            // The model is cleared first so the loaded pipeline replaces the existing one instead
            // of extending it. Each subgroup tagged with PipeModel.TypeID is loaded into the same
            // model in turn.
            pipeModel.Clear();
            foreach (Hdf5Group subGroup in group.Groups)
            {
                id.Read(subGroup);
                if (id.TypeID == PipeModel.TypeID)
                {
                    pipeModel.LoadH5(subGroup);
                }
            }
        }

        public class DataIO : IToolDataIO
        {
            public SettingsFilterTool SettingsFilterTool { get; set; }
            public PipeModel PipeModel { get; set; }
            public long From { get; set; }
            public long To { get; set; }
            public bool HasError { get; set; }
            public string ErrorMessage { get; set; }
        }
    }
}
