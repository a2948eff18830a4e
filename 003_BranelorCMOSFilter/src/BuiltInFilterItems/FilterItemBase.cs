/*
 * Shared base for filter items. Subclasses provide serialization, the H5 field types and
 * InitializeFilterAlgorithm, while this class holds the parameter list and the IFilter that Apply
 * and UpdatePreview use. Initialize picks a configuration control by Meta.GroupID (1 time, 2
 * space, anything else no preview). It then connects parameter changes so that each change
 * rebuilds the filter and refreshes the preview.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Branelor.DataStream;
using BranelorFilterLib;


namespace Branelor.CMOS.Filter.BuiltInFilterItems
{
    public abstract class FilterItemBase : IFilterItem
    {
        /// <summary>
        /// The configuration control reads this list once, when it is built in Initialize, so
        /// parameters must be added before that call to get a row and a change subscription.
        /// </summary>
        protected readonly List<Parameter> Parameters = new List<Parameter>();
        protected IFilter Filter;

        protected FilterItemBase()
        {
        }

        /// <see cref="IFilterItem.ToArray"/>
        public abstract byte[] ToArray();

        /// <see cref="IFilterItem.ToObject"/>
        public abstract void ToObject(byte[] buffer, int version);

        /// <see cref="IFilterItem.GetH5DataType"/>
        public abstract List<Tuple<string,enRawDataType>> GetH5DataType();
        public abstract void InitializeFilterAlgorithm();

         public int Version { get; protected set; }

        /// <see cref="IFilterItem.Apply"/>
        public void Apply(DataBlock<double> source, IProgress<int> progress)
        {
            // Filter has to be assigned before this runs, or the call throws a
            // NullReferenceException.
            Filter.Apply(source, progress);
        }

        /// <see cref="IFilterItem.ConfigControl"/>
        public UserControl ConfigControl { get; set; }

        /// <see cref="IFilterItem.Meta"/>
        public IFilterItemMeta Meta { get; set; }

        /// <see cref="IFilterItem.UpdatePreview"/>
        public void UpdatePreview()
        {

            // The cast gives null if Initialize has not run or ConfigControl was set to a control
            // of another type, and the null-conditional call then skips the preview.
            var configControl = ConfigControl as FilterConfig;

            configControl?.UpdatePreview(Filter);
        }        
        
        /// <see cref="IFilterItem.Initialize"/>
        public void Initialize()
        {
            FilterConfig configControl;
            // Meta must be set before Initialize, since both the switch and the control
            // constructors read it.
            switch (Meta.GroupID)
            {
                case 1:
                    configControl = new FilterConfigTime(Meta, Parameters);
                    break;
                case 2:
                    configControl = new FilterConfigSpace(Meta, Parameters);
                    break;
                default:
                    configControl = new FilterConfigNoPreview(Meta, Parameters);
                    break;
            }
            // Subscribing here means later parameter edits call back into this item.
            configControl.EvtParameterChanged += OnEvtParameterChanged;
            ConfigControl = configControl;
        }


        private void OnEvtParameterChanged()
        {
            // The filter is rebuilt first so the preview is drawn with the new parameter values
            // rather than the previous ones.
            InitializeFilterAlgorithm();
            UpdatePreview();
        }
    }
}
