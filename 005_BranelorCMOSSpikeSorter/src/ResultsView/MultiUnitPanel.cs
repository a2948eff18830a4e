/*
 * User control that shows the spike times of several units as a raster plot, one row per unit. The
 * constructor builds a FastLine raster plot that fills the control, with a fixed Y range of 0 to
 * 10 and with zooming and automatic Y scaling turned off. SetUnits rebuilds the plot from scratch
 * on each call: it clears all traces, sets the X range to 0..duration, adds one trace per unit
 * keyed by the unit's Index, then hands over every unit's time stamps in one dictionary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Branelor.DataStream;
using Branelor.TChart.FastLine;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    public class MultiUnitPanel : UserControl
    {
        private FastLine rasterPlot;
        private System.ComponentModel.IContainer components;

        public MultiUnitPanel()
        {
            InitializeComponent();
            rasterPlot = new FastLine(0, FastLine.enStyle.RasterLine);
            rasterPlot.Dock = DockStyle.Fill;
            rasterPlot.ToolStripVisible = false;
            rasterPlot.AutoAdjustYAxes = false;
            rasterPlot.XAxisVisible = true;
            rasterPlot.YAxisVisible = true;
            rasterPlot.LegendVisible = false;
            rasterPlot.ZoomAllowed = false;
            rasterPlot.Settings.SignalTimeUnit = new Unit(enUnit.ms, -6);
            rasterPlot.Settings.XAxesUnit = new Unit(enUnit.ms, 0);
            rasterPlot.Settings.YAxesUnit = new Unit(enUnit.none, 0);
            rasterPlot.Settings.YAxesMin = 0;
            rasterPlot.Settings.YAxesMax = 10;
            ((SettingsRasterTrace)rasterPlot.Settings).ShowTraceLabels = true;
            this.Controls.Add(rasterPlot);
        }

        //-------------------------------------------------------------------------------------------------------------------------------------
        // Assign units to rows and add time stamps to the raster plot.
        //
        public void SetUnits(List<AnalysisUnit> units, long duration)
        {
            // Painting stays suspended while the traces are rebuilt, so the plot redraws once at
            // ResumePaint.
            rasterPlot.SuspendPaint();
            rasterPlot.RemoveAll();
            rasterPlot.SetXAxisMinimum(0);
            rasterPlot.XSpan(duration);
            rasterPlot.Settings.XAxesSpan = duration;
            for (int i = units.Count - 1; i >= 0; i--)
            {
                rasterPlot.Traces.AddTrace(units[i].Index);
                // Labels are one-based: a unit with Index 0 is shown as "1".
                rasterPlot.Settings.SettingsTrace[units[i].Index].Label = (units[i].Index + 1).ToString();
            }

            // ToDictionary throws if two units share an Index. The cast on the next line throws if
            // Traces is not a RasterTrace.
            var timeStamps = units.ToDictionary(x => x.Index, x => x.Unit.Time);
            ((RasterTrace)rasterPlot.Traces).AddRasterTimeStamps(timeStamps);

            rasterPlot.ResumePaint();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "MultiUnitPanel";
            this.Size = new Size(595, 390);
            this.ResumeLayout(false);
        }
    }
}
