using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Branelor.MeaTrace;

namespace Branelor.CMOS.SpikeExplorer
{
	/// <summary>
	/// User control to overlay plots.
	/// </summary>
	public partial class WaveformPlot : UserControl
	{
		private MeaTraces plots = new MeaTraces();

		/// <summary>
		/// Constructor.
		/// </summary>
		public WaveformPlot()
		{
			InitializeComponent();

			this.DoubleBuffered = true;

            this.plots.ToolStripVisible = true;
            this.plots.ToolStripYAxisControlsVisible = true;
            this.plots.ToolStripXSpanControlVisible = true;
            this.plots.ToolStripExcludeControlVisible = false;
            this.plots.ToolStripOverlayControlsVisible = false;
            this.plots.ToolStripSelectControlVisible = false;
            this.plots.ToolStripSelectDisplayModeVisible = false;
            this.plots.SetDisplayMode(enDisplayMode.Overlay);
            this.plots.DisplayOverlaySampleCount = true;
            this.plots.SelectOnClick = false;

			this.plots.Dock = DockStyle.Fill;
			// The visible y range is started from the range in the plot settings.
			this.plots.YRange = this.plots.Settings.YAxisRange;
			this.Controls.Add(this.plots);
		}

		public void SetCutoutSize(long preInterval, long postInterval)
		{
			if (this.InvokeRequired)
			{
				// Every public method here follows the same pattern: when called off the UI thread
				// it re-invokes itself synchronously on that thread and returns, so the plot
				// control is only changed from its own thread.
				this.Invoke(new DelegateSetCutoutSize(SetCutoutSize), preInterval, postInterval);
				return;
			}
            // The overlay window spans the whole cutout, samples before and after the spike
            // together; for example 20 before and 40 after give an interval of 60.
            this.plots.OverlayInterval = preInterval + postInterval;
		}

		/// <summary>
		/// Clears all plot data.
		/// </summary>
		public void ClearData()
		{
			if (this.InvokeRequired)
			{
				Invoke(new DelegateClearData(ClearData));
				return;
			}
			this.plots.ClearData();
		}

		/// <summary>
		/// Adds a plot canvas to the control.
		/// </summary>
		/// <param name="id">Id of the plot</param>
		/// <param name="label">Label to display</param>
		public void AddPlot(int id, string label)
		{
			if (this.InvokeRequired)
			{
				Invoke(new DelegateAddPlot(AddPlot), id, label);
				return;
			}
            this.plots.AddChannel(id, label);
		}
		
		/// <summary>
		/// Adds new plot canvases to the control.
		/// </summary>
		/// <param name="ids">Ids and labels to add</param>
		public void AddPlots(List<Tuple<int, string>> ids)
		{
			if (this.InvokeRequired)
			{
				Invoke(new DelegateAddPlots(AddPlots), ids);
				return;
			}

			foreach(Tuple<int, string> tu in ids)
			{
				// Runs on the UI thread already, so each AddPlot call goes straight to the channel
				// list without another Invoke.
				AddPlot(tu.Item1, tu.Item2);
			}
		}

		/// <summary>
		/// Removes a plot from the control.
		/// </summary>
		/// <param name="id">Id of the plot to remove</param>
		public void RemovePlot(int id)
		{
			if (this.InvokeRequired)
			{
				Invoke(new DelegateRemovePlot(RemovePlot), id);
				return;
			}
            this.plots.RemoveChannel(id);
		}
		
		/// <summary>
		/// Removes all plots from the control.
		/// </summary>
		public void RemovePlots()
		{
			if (this.InvokeRequired)
			{
				Invoke(new DelegateRemovePlots(RemovePlots));
				return;
			}

			// Layout is suspended while all channels are removed so the control does not re-layout
			// after each removal.
			this.SuspendLayout();
            this.plots.RemoveChannels();
			this.ResumeLayout();
		}

		/// <summary>
		/// Sets the plot data of the plot with the specified id.
		/// </summary>
		/// <param name="id">Id of the plot</param>
		public  void SetPlotData(int id, long from, long tick, Dictionary<long, double[]> data)
		{
			if (this.InvokeRequired)
			{
				Invoke(new DelegateSetPlotData(SetPlotData), id, from, tick, data);
				return;
			}

            // Existing waveforms of this plot are cleared first so each call replaces rather than
            // adds to them, and the tick is set before any data is added.
            this.plots.ClearData(id);
            this.plots.SetTick(id, tick);
			// Only the values are used; the dictionary keys and the from argument do not affect
			// what is drawn, and every waveform is added with offset 0 so all overlay from the
			// same start.
			foreach (KeyValuePair<long, double[]> entry in data)
			{
                this.plots.AddConvertedOverlayData<double>(id, entry.Value, 0L);
			}
		}

		public void ClearPlotData(int id)
		{
			if (this.InvokeRequired)
			{
				Invoke(new DelegateClearPlotData(ClearPlotData), id);
				return;
			}

            this.plots.ClearData(id);
		}

		public void YAdjustAxes()
		{
			if (this.InvokeRequired)
			{
				Invoke(new DelegateYAdjustAxes(YAdjustAxes));
				return;
			}

            this.plots.YAdjustAxes();
		}

		#region Delegates
		private delegate void DelegateClearData();
		private delegate void DelegateAddPlot(int id, string label);
		private delegate void DelegateAddPlots(List<Tuple<int, string>> ids);
		private delegate void DelegateRemovePlot(int id);
		private delegate void DelegateRemovePlots();
		private delegate void DelegateSetPlotData(int id, long from, long tick, Dictionary<long, double[]> data);
		private delegate void DelegateYAdjustAxes();
		private delegate void DelegateClearPlotData(int id);
		private delegate void DelegateSetCutoutSize(long preInterval, long postInterval);
		#endregion
	}
}
