/*
 * Preview control for filters that work on time series. A 20000-sample test signal is built once.
 * It is plotted unchanged on a chart in the raw panel, and each UpdatePreview call applies the
 * filter to a new block built from that signal and plots the result on a second chart in the
 * filtered panel. Both charts get identical settings, with legend, toolbar and axes hidden and the
 * Y axis auto-scaled, so the two curves are shown on comparable scales.
 */
using System;
using System.Windows.Forms;
using Branelor.DataStream;
using Branelor.TChart.FastLine;
using BranelorFilterLib;

namespace Branelor.CMOS.Filter.BuiltInFilterItems
{
    public class FilterConfigTime : FilterConfig
    {
        private delegate void DelegateUpdatePreview(IFilter filer);

        private FastLine rawTrace;
        private FastLine previewTrace;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// A field initializer, so the signal exists before the constructor body creates the charts
        /// that plot it.
        /// </summary>
        private DataBlock<double> previewData = Utils.GenTestDataTime(20000);

        public FilterConfigTime(IFilterItemMeta meta, System.Collections.Generic.List<Parameter> parameters) : base(meta, parameters)
        {
            InitializeComponent();
            previewTrace = new FastLine(0, FastLine.enStyle.Line)
                            {
                                LegendVisible = false,
                                ToolStripVisible = false,
                                XAxisVisible = false,
                                YAxisVisible = false,
                                Width = 200,
                                Height = 150,
                                Dock = DockStyle.Top
                            };
            previewTrace.Settings.UpdateXAxes = true;
            previewTrace.Settings.Tick = 50;
            // 200 * 1000 gives an X span of 200000. Any change should be applied to both charts so
            // that raw and filtered stay aligned.
            previewTrace.Settings.XAxesSpan = 200 * 1000;
            previewTrace.SetXAxisMinimum(0);
            previewTrace.AutoAdjustYAxes = true;
            previewTrace.Traces.AddTrace();
            pFiltered.Controls.Add(previewTrace);

            rawTrace = new FastLine(0, FastLine.enStyle.Line)
                            {
                                LegendVisible = false,
                                ToolStripVisible = false,
                                XAxisVisible = false,
                                YAxisVisible = false,
                                Width = 200,
                                Height = 150,
                                Dock = DockStyle.Top
                            };
            rawTrace.Settings.UpdateXAxes = true;
            rawTrace.Settings.Tick = 50;
            rawTrace.Settings.XAxesSpan = 200 * 1000;
            rawTrace.SetXAxisMinimum(0);
            rawTrace.AutoAdjustYAxes = true;
            rawTrace.Traces.AddTrace();
            // The chart takes long values, so each double is cast. The cast truncates toward zero,
            // for example 2.7 becomes 2 and -2.7 becomes -2, so fractional detail below 1 is lost
            // in the plot.
            rawTrace.AddDataConverted(0, 0, Array.ConvertAll(previewData.Get(0, 0), x=> (long)x));
            pRaw.Controls.Add(rawTrace);
        }

        public override void UpdatePreview(IFilter filter)
        {
            // Marshals cross-thread calls onto the thread that owns the chart controls before
            // touching them.
            if (InvokeRequired)
            {
                Invoke(new DelegateUpdatePreview(UpdatePreview), filter);
                return;
            }

            // The filter works on a new block built from previewData, leaving the field itself as
            // the input for later calls.
            var dataBlock = new DataBlock<double>(previewData);
            filter.Apply(dataBlock);
            // Uses the same truncating conversion as the raw trace, so both plots lose fractions
            // in the same way.
            previewTrace.AddDataConverted(0, 0, Array.ConvertAll(dataBlock.Get(0, 0), x => (long)x));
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
