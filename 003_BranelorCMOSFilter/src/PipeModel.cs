/*
 * Holds an ordered chain of filter items, which a LibModel creates from type GUID strings, and
 * shows the chosen item's configuration control in an optional ConfigPanel, marshalling panel work
 * onto that panel's UI thread. The chain is saved as one HDF5 group with one dataset per filter,
 * each tagged with a 1-based PipeIndex, and LoadH5 appends the filters back in that order.
 * DeepCopy and Equals both go through each item's serialised bytes, so two chains match when their
 * filter types and field values match position by position.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Branelor.Hdf5.FileIO;
using Branelor.DataStream;
using Branelor.CMOS.Filter.BuiltInFilterItems;

namespace Branelor.CMOS.Filter
{
    public class PipeModel
    {
        /// <summary>
        /// Type and TypeID label the saved group, and LoadH5 accepts only a group whose stored
        /// TypeID equals this one.
        /// </summary>
        public static string Type = "PipeModel";
        public static Guid TypeID = new Guid("C632506D-C961-4A9F-B22B-AC7A56CE3552");

        private readonly LibModel itemProvider;

        /// <summary>
        /// Public observable list. PipeView rebuilds its tiles on every change to it, so edits made
        /// directly here are shown as well.
        /// </summary>
        public ObservableCollection<IFilterItem> PipeData;

        /// <summary>
        /// Optional. While it is null, ShowConfig and HideConfig do nothing.
        /// </summary>
        public Panel ConfigPanel;

        public PipeModel(LibModel itemProvider)
        {
            PipeData = new ObservableCollection<IFilterItem>();
            this.itemProvider = itemProvider;
        }

        public void Insert(int index, string guid)
        {
            // index must lie between 0 and Count, or the collection throws.
            PipeData.Insert(index, itemProvider.CreateFilterItem(guid));
        }

        public void Clear()
        {
            // The config is hidden first, so the panel no longer holds a control from an item that
            // is removed.
            HideConfig();
            PipeData.Clear();
        }

        public void RemoveAt(int index)
        {
            HideConfig();
            PipeData.RemoveAt(index);
        }

        private delegate void DelegateShowConfig(int index);

        public void ShowConfig(int index)
        {
            if(ConfigPanel != null)
            {
                if (ConfigPanel.InvokeRequired)
                {
                    ConfigPanel.Invoke(new DelegateShowConfig(ShowConfig), index);
                    return;
                }

                // Clearing before adding keeps the panel to the one control added below. An index
                // outside the list throws.
                ConfigPanel.Controls.Clear();

                // Only FilterItemBase items get a preview refresh before their control is shown.
                if(PipeData[index] is FilterItemBase item)
                    item.UpdatePreview();

                PipeData[index].ConfigControl.Dock = DockStyle.Top;
                PipeData[index].ConfigControl.AutoSize = true;
                ConfigPanel.Controls.Add(PipeData[index].ConfigControl);
            }
        }

        private delegate void DelegateHideConfig();

        internal void HideConfig()
        {
            if (ConfigPanel != null)
            {
                if (ConfigPanel.InvokeRequired)
                {
                    ConfigPanel.Invoke(new DelegateHideConfig(HideConfig));
                    return;
                }

                if (ConfigPanel.IsHandleCreated && !ConfigPanel.IsDisposed)
                {
                    ConfigPanel.Invoke(new MethodInvoker(() =>
                    {
                        ConfigPanel.Controls.Clear();
                    }));
                }
            }
        }

        public void SaveH5(Writer writer, Hdf5Group group)
        {
            // Each save gets a fresh instance GUID. Only the type GUID is checked on load.
            Identifier identifier = new Identifier(Type, TypeID, "Pipe", Guid.NewGuid());
            Hdf5Group grp = writer.AddGroup<Hdf5Group>(group, identifier);

            // Datasets are named "1 Name", "2 Name" and so on. The same counter is written to the
            // PipeIndex attribute that LoadH5 sorts by.
            int i = 1;
            // Each dataset holds a single record of the item's compound type, described by
            // GetH5DataType and filled from ToArray's bytes.
            ulong[] dim = { 1 };
            foreach(var item in PipeData)
            {
                identifier = new Identifier(item.Meta.Name, Guid.Parse(item.Meta.Guid), i + " " + item.Meta.Name, Guid.NewGuid());
                Hdf5Dataset set = writer.WriteCustomDataset(grp, identifier, item.Meta.Version, item.GetH5DataType(), dim, item.ToArray());
                writer.SetAttribute(set, enRawDataType.int32, "PipeIndex", i);
                i++;
            }
        }

        public void LoadH5(Hdf5Group group)
        {
            var identifier = new Identifier();
            identifier.Read(group);

            if(identifier.TypeID == TypeID)
            {
                // The group lists its datasets in name order ("10 ..." before "2 ..."), so the
                // filters are appended in the order of their stored PipeIndex.
                foreach(Hdf5Dataset dataset in group.Datasets.OrderBy(d => (int)d.Attributes["PipeIndex"].Value))
                {
                    identifier.Read(dataset);
                    DatasetPacket<byte> data = dataset.ReadByteArray();
                    var version = (int)dataset.Attributes["Version"].Value;
                    var index = (int)dataset.Attributes["PipeIndex"].Value;

                    // The dataset's stored type GUID selects which filter LibModel creates. The
                    // same identifier object is reread for each dataset.
                    IFilterItem filter = itemProvider.CreateFilterItem(identifier.TypeID.ToString());
                    filter.ToObject(data.Data, version);
                    // A setting that raises no change event (the family) takes effect only here.
                    filter.InitializeFilterAlgorithm();

                    PipeData.Add(filter);

                    // Each new filter's config is shown in turn, so after loading the panel holds
                    // the last filter's control.
                    ShowConfig(PipeData.Count - 1);
                }
            }
            else
            {
                throw new Exception("PipeModel: Error loading data from file.");
            }
        }

        public void DeepCopy(PipeModel source)
        {
            // Clears this chain and its panel first. Each copy is a new filter rebuilt from the
            // source item's serialised bytes, so no filter object is shared between the two
            // models.
            Clear();
            foreach (var i in source.PipeData)
            {
                var bytes = i.ToArray();
                var di = itemProvider.CreateFilterItem(i.Meta.Guid);
                di.ToObject(bytes, i.Meta.Version);
                di.InitializeFilterAlgorithm();
                PipeData.Add(di);
            }
        }

        /// <summary>
        /// Sums Width over the spatial filters only. For example, widths 3 and 5 with a non-spatial
        /// filter between them give 8, and an empty chain gives 0.
        /// </summary>
        public int GetSpatialFilterWidth()
        {
            int width = 0;
            foreach (var filterItem in PipeData)
            {
                if (filterItem is ISpatialFilterItem spatialFilterItem)
                {
                    width += spatialFilterItem.Width;
                }
            }
            return width;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires an exact type match, so an instance of a subclass never equals a PipeModel.
            if (obj.GetType() != typeof(PipeModel))
            {
                return false;
            }

            PipeModel model = (PipeModel)obj;
            if (PipeData.Count != model.PipeData.Count)
            {
                return false;
            }

            // At each position the type GUID is compared first, then the field values. A length
            // mismatch has already returned false above.
            for (int i = 0; i < PipeData.Count; i++)
            {
                IFilterItem item1 = PipeData[i];
                IFilterItem item2 = model.PipeData[i];

                // Chains are equal when the filters' types and stored values match in order.
                if (item1.Meta.Guid != item2.Meta.Guid || !FieldValues(item1).SequenceEqual(FieldValues(item2)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A filter's stored values in field order. A string field holds a pointer to native text
        /// (new for every serialisation), so its text is compared, not its bytes.
        /// </summary>
        private static IEnumerable<string> FieldValues(IFilterItem item)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(item.ToArray()));
            foreach (Tuple<string, enRawDataType> field in item.GetH5DataType())
            {
                // Reads the record in GetH5DataType order: a string field as an 8-byte pointer, a
                // double as 8 bytes turned into round-trip "R" text, and any other type as a
                // 4-byte int. For example, fields (Int32 3, Double 0.5) yield "3" and "0.5".
                yield return field.Item2 == enRawDataType.String ? Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64()))
                    : field.Item2 == enRawDataType.Double ? reader.ReadDouble().ToString("R") : reader.ReadInt32().ToString();
            }
        }

        public override int GetHashCode()
        {
            return PipeData.GetHashCode();
        }
    }
}
