/*
 * Preview control for filters that work on 2D data. A 65 by 65 test block is generated once; its
 * bitmap is shown in the raw panel. Each UpdatePreview call applies the filter to a new block
 * built from that data and shows the result as a bitmap in the filtered panel.
 */
using System.Drawing;
using System.Windows.Forms;
using Branelor.DataStream;
using BranelorFilterLib;

namespace Branelor.CMOS.Filter.BuiltInFilterItems
{
    public class FilterConfigSpace : FilterConfig
    {
        private delegate void DelegateUpdatePreview(IFilter filer);

        private PictureBox previewFrame;
        /// <summary>
        /// 100 by 100 matches the minimum size the designer gives both preview panels.
        /// </summary>
        private const int ImageWidth = 100;
        private const int ImageHeight = 100;
        private readonly DataBlock<double> previewData;
        private System.ComponentModel.IContainer components;


        public FilterConfigSpace(IFilterItemMeta meta, System.Collections.Generic.List<Parameter> parameters)
            : base(meta, parameters)
        {
            InitializeComponent();
            // Kept as the fixed input for every preview, so successive previews of different
            // settings start from the same data.
            previewData = BranelorFilterLib.Utils.GenTestData(1, 65, 65);

            previewFrame = new PictureBox() { SizeMode = PictureBoxSizeMode.Zoom, Width = ImageWidth, Height = ImageHeight, Dock = DockStyle.Fill };
            PictureBox rawFrame;
            
            // The raw image is drawn once here and never updated.
            rawFrame = new PictureBox() { SizeMode = PictureBoxSizeMode.Zoom, Width = ImageWidth, Height = ImageHeight, Dock = DockStyle.Fill, Image = (Image)Utils.bitmapFromByteDataBlock(previewData) };

            pRaw.Controls.Add(rawFrame);
            pFiltered.Controls.Add(previewFrame);
        }

        public override void UpdatePreview(IFilter filter)
        {
            // Called from another thread, the update is re-run on the UI thread, because the image
            // is set on a control.
            if (InvokeRequired)
            {
                Invoke(new DelegateUpdatePreview(UpdatePreview), filter);
                return;
            }

            // The filter is applied to a new DataBlock built from previewData rather than to
            // previewData itself, which is still passed to the constructor for the next call.
            var dataBlock = new DataBlock<double>(previewData);
            filter.Apply(dataBlock);
            previewFrame.Image = Utils.bitmapFromByteDataBlock(dataBlock);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
