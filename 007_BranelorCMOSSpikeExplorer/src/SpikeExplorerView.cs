using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Branelor.CMOS.Base;
using Branelor.CMOS.GuiTools;
using Branelor.DataStream;
using Branelor.TChart.FastLine;

namespace Branelor.CMOS.SpikeExplorer
{
	public partial class SpikeExplorerView : UserControl, ICMosToolView
	{
		#region Enumerations

		private delegate void DelegateSetMode(enProcessingMode mode);
		private delegate void DelegateSetState( enState state );
		

		/// <summary>
		/// Commands used by this Tool.
		/// </summary>
		public enum enCommand : int
		{
			/// <summary>
			/// Command to start the data processing in the tool.
			/// </summary>
			StartProcess,
			/// <summary>
			/// Command to stopo the data processing in the tool.
			/// </summary>
			StopProcess,
			/// <summary>
			/// Command to open the export dialog.
			/// </summary>
			Export,
			/// <summary>
			/// Command to open the settings dialog.
			/// </summary>
			Settings,
			/// <summary>
			/// Command to open the sensor selection dialog.
			/// </summary>
			ConfigSensor,
			/// <summary>
			/// Command to open the ground truth export dialog.
			/// </summary>
			ExportGT
		}

		/// <summary>
		/// Possible states of the tool.
		/// </summary>
		public enum enState : int
		{
			/// <summary>
			/// idle.
			/// </summary>
			Idle,
			/// <summary>
			/// processing data.
			/// </summary>
			ProcessData,
			/// <summary>
			/// activity peak extraction.
			/// </summary>
			ExtractActivityPeaks,
			/// <summary>
			/// disabled.
			/// </summary>
			Disabled
		}

		#endregion


		#region Properties

		/// <summary>
		/// Access to the tool's SensorArray control.
		/// </summary>
		public SensorArrayView SensorArray { get; set; }

		/// <summary>
		/// Access to the tool's RasterPlot control.
		/// </summary>
		public FastLine RasterPlot { get; set; }

		/// <summary>
		/// Access to the tool's WaveFormPlot control.
		/// </summary>
		public WaveformPlot WaveformPlot { get; set; }

		/// <summary>
		/// Event emmitted upon pressing of a control element button.
		/// </summary>
		public event Action<ControlEventArgs> EvtControl;


		/// <summary>
		/// Visibility property for tool strip in the main view.
		/// </summary>
		public bool ToolStripVisible
		{
			get 
			{ 
				return this.toolStrip.Visible; 
			}
			set
			{
				this.toolStrip.Visible = value;
			}
		}

        /// <summary>
        /// Gets the parent container size of the raster plot.
        /// </summary>
        public Size RasterPlotParentSize
        {
            get { return this.splitContainerTopBottom.Panel2.Size; }
        }

		#endregion


		#region Private variables

		private enProcessingMode mode;
		/// <summary>
		/// Set by SetRawDataAvailable, which, unlike SetMode and SetState, does not marshal to the
		/// UI thread and so must be called on it.
		/// </summary>
		private bool isRawDataAvailable;
		/// <summary>
		/// Starts as Disabled so nothing can be used until SetState reports another state.
		/// </summary>
		private enState state = enState.Disabled;
		#endregion


		/// <summary>
		/// Constructor.
		/// </summary>
		public SpikeExplorerView()
		{
			InitializeComponent();

			//Create the Tchart control
			WaveformPlot = new WaveformPlot();
			WaveformPlot.Dock = DockStyle.Fill;
			WaveformPlot.Location = new Point(0, 0);
			WaveformPlot.Name = "WaveformPlot";
			// Added after InitializeComponent so the waveform plot fills the right half of the
			// upper split.
			this.splitContainerLeftRight.Panel2.Controls.Add(WaveformPlot);

			//Create the raster plot control
			RasterPlot = new FastLine(-1, FastLine.enStyle.Bar);
			RasterPlot.Dock = DockStyle.Top;
			RasterPlot.ToolStripVisible = false;
			RasterPlot.AutoAdjustYAxes = false;
			RasterPlot.XAxisVisible = true;
			RasterPlot.YAxisVisible = true;
			RasterPlot.LegendVisible = false;
			// Signal timestamps are in microseconds while the x axis is drawn in seconds.
			RasterPlot.Settings.SignalTimeUnit = new Unit(enUnit.second, -6); // Microseconds
			RasterPlot.Settings.XAxesUnit = new Unit(enUnit.second, 0); // Seconds
			RasterPlot.Settings.YAxesUnit = new Unit(enUnit.none, 0);     // Unknown
			// The y range is fixed at 0 to 100 because automatic y adjustment is switched off
			// above.
			RasterPlot.Settings.YAxesMin = 0;
			RasterPlot.Settings.YAxesMax = 100;
			RasterPlot.Settings.ShowTraceLabels = true;
			RasterPlot.Settings.TraceDistance = 1;
			RasterPlot.Settings.StackDirection = SettingsRasterTrace.enStackDirection.Top;
			this.splitContainerTopBottom.Panel2.Controls.Add(RasterPlot);

			// Panel for Raster Plot is scrollable
			this.splitContainerTopBottom.Panel2.AutoScroll = true;

			// Create the SensorArray control
			SensorArray = new SensorArrayView();
			SensorArray.ToolStripVisible = true;
			SensorArray.ToolStripSelectSensorsSpikesFixedSizeVisible = true;
			SensorArray.ToolStripRangeVisible = true;
			SensorArray.ToolStripOpenSettingsDialogVisible = true;
			SensorArray.SensorSelection = MeaField.enSensorSelection.OnlyActive;
			SensorArray.SiteSelection = MeaField.enSiteSelection.OnlyActive;
			SensorArray.BitMapInterpolationMode = InterpolationMode.HighQualityBicubic;
			SensorArray.EnableRoiResize = false;
			SensorArray.SettingsRois.DefaultRoiCursor.ShowCrossHairLines = false;
			this.splitContainerLeftRight.Panel1.Controls.Add(SensorArray);
		}

		/// <summary>
		/// Sets the tool's mode to offline or online processing.
		/// </summary>
		/// <param name="mode">enProcessingMode</param>
		public void SetMode(enProcessingMode mode)
		{
			// Called from processing threads; the call is marshalled to the UI thread and repeated
			// there, because controls may only be touched on the thread that created them.
			if (this.InvokeRequired)
			{
				Invoke(new DelegateSetMode(SetMode), mode);
				return;
			}

			this.mode = mode;

			EnableStartStopProcessButton();
		}

		/// <summary>
		/// Enables the "Start/ Stop Processing" button, if all requirements are met.
		/// </summary>
		private void EnableStartStopProcessButton()
		{
            // The button toggles between start and stop, so it stays enabled while processing so
            // the run can be stopped; starting is only offered when idle in offline mode. Without
            // raw data it is always disabled, whatever the state or mode.
            this.toolStripButtonStartStopProcess.Enabled = (    this.isRawDataAvailable 
                                                            && ((    this.state == enState.ProcessData)
                                                               || (  (this.state == enState.Idle)
                                                                  && (this.mode == enProcessingMode.Direct))));
		}

		/// <summary>
		/// Enables/ disables the "Start/ Stop Processing" button.
		/// </summary>
		/// <param name="rawDataAvailable">True, if data is available for processing</param>
		public void SetRawDataAvailable(bool rawDataAvailable)
		{
			this.isRawDataAvailable = rawDataAvailable;

			EnableStartStopProcessButton();
		}

		/// <summary>
		/// Sets the state of the tool.
		/// </summary>
		/// <param name="state">State to set</param>
		public void SetState( enState state )
		{
			if (this.InvokeRequired)
			{
				Invoke(new DelegateSetState(SetState), state);
				return;
			}

			// The state is stored before the button check at the end, which reads it.
			this.state = state;

			if (state == enState.ProcessData)
			{
				this.toolStripButtonSettings.Enabled = false;
				this.toolStripButtonExport.Enabled = false;
				// The same button shows a stop image while processing and the process image when
				// idle; Disabled and ExtractActivityPeaks leave the image as it was.
				this.toolStripButtonStartStopProcess.Image = Properties.Resources.CMOS_MEA_Control_stop_24;

				this.SensorArray.Enable(false);
				this.WaveformPlot.Enabled = false;
				this.RasterPlot.Enabled = false;
			}
			else if (state == enState.Idle)
			{
				this.toolStripButtonSettings.Enabled = true;
				this.toolStripButtonExport.Enabled = true;
				this.toolStripButtonStartStopProcess.Image = Properties.Resources.CMOS_MEA_Control_process;

				this.SensorArray.Enable(true);
				this.WaveformPlot.Enabled = true;
				this.RasterPlot.Enabled = true;
			}
			else if (state == enState.Disabled)
			{
				this.toolStripButtonSettings.Enabled = false;
				this.toolStripButtonExport.Enabled = false;

				this.SensorArray.Enable(false);
				this.WaveformPlot.Enabled = false;
				this.RasterPlot.Enabled = false;
			}
			else if (state == enState.ExtractActivityPeaks)
			{
				this.toolStripButtonSettings.Enabled = false;
				this.toolStripButtonExport.Enabled = false;

				this.SensorArray.Enable(false);
				this.WaveformPlot.Enabled = false;
				this.RasterPlot.Enabled = false;
			}
			
			this.EnableStartStopProcessButton();

			// Refresh repaints the strip at once so the changed images and enabled states show
			// without waiting for the next paint.
			this.toolStrip.Refresh();
		}

		/// <summary>
		/// Sends a command.
		/// </summary>
		/// <param name="command">Command to send</param>
		private void SendCommand(enCommand command)
		{
			// Copying is not needed here; with no subscriber the command is dropped silently.
			if (this.EvtControl != null)
			{
				this.EvtControl.Invoke(new ControlEventArgs(command));
			}
		}
		#region Control and Event handlers

		private void OnToolStripButtonStartStopProcessClick(object sender, EventArgs e)
		{
			// Clicks in any other state send nothing, since the button then has no defined
			// meaning.
			if (this.state == enState.Idle)
			{
				SendCommand(enCommand.StartProcess);
			}
			else if (this.state == enState.ProcessData)
			{
				SendCommand(enCommand.StopProcess);
			}
		}

		private void OnToolStripButtonExportClick(object sender, EventArgs e)
		{
			SendCommand(enCommand.Export);
		}

		private void OnToolStripButtonSettingsClick(object sender, EventArgs e)
		{
			SendCommand(enCommand.Settings);
		}

		/// <summary>
		/// Called whenever the parent container of raster plot is resized.
		/// </summary>
		/// <param name="sender">Event emmiter</param>
		/// <param name="e">Event arguments</param>
		private void OnSplitContainerTopBottomPanel2SizeCahnged(object sender, EventArgs e)
		{
            // The handler can fire from InitializeComponent while the panel is laid out, before
            // the constructor has created the raster plot.
            if (this.RasterPlot != null)
            {
			// Adjust size to enable scrolling, when the traces cannot be visualized fully
				int minSize = 50 + (this.RasterPlot.Settings.SettingsTrace.Count * 9);
                int size = (minSize > this.RasterPlotParentSize.Height) ? minSize : this.RasterPlotParentSize.Height;
                this.RasterPlot.Size = new Size(this.RasterPlot.Size.Width, size);
            }
		}
		#endregion


		#region Event emulation

		/// <summary>
		/// Arguments for emmitting an event upon control panel interaction.
		/// </summary>
		public class ControlEventArgs : EventArgs
		{
			/// <summary>
			/// Command given by the tool.
			/// </summary>
			public enCommand Command { get; private set; }

			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="command">Command given by the tool.</param>
			public ControlEventArgs(enCommand command)
			{
				this.Command = command;
			}
		}


		/// <summary>
		/// Releases the resources used by the control.
		/// </summary>
		/// <param name="disposing">If true, resources are disposed.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

	}
}
