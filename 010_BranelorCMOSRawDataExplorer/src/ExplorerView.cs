/*
 * Hosts a sensor-array image, a region-of-interest trace chart and a zoomed single-trace chart
 * under one toolbar, and turns toolbar input into events for an owner. Clicks become EvtControl
 * commands, while the two numeric boxes raise EvtMovieSlowDown and EvtFramesPerSingleStep. The
 * owner drives the toolbar back through SetMode, SetState and the SetToolbar methods, which hop
 * onto the UI thread with Invoke. The stored mode and state are shared between these paths:
 * SetState reads the mode, and the Start/Pause click reads the state, so SetMode should come
 * before SetState(Idle).
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Branelor.MeaTrace;
using Branelor.CMOS.Base;
using System.Drawing.Drawing2D;
using Branelor.DataStream;
using Branelor.CMOS.GuiTools;
using Branelor.FormsTools;
using Branelor.TChart.FastLine;
using Branelor.CMOS.RawDataExplorer.Properties;

namespace Branelor.CMOS.RawDataExplorer
{
	/// <summary>
	/// Summary description for ExplorerView.
	/// </summary>
	public class ExplorerView : System.Windows.Forms.UserControl, ICMosToolView
	{
		public ExplorerView()
		{
			InitializeComponent();

			// This runs after InitializeComponent, which gave both tool strip items a range of 0
			// to 100. The inner controls here get 1 to 1000 frames per step and 0 to 1000 for
			// slow-down.
			toolStripNumericUpDownFramesPerStep.NumericUpDownControl.Minimum = 1;
			toolStripNumericUpDownFramesPerStep.NumericUpDownControl.Maximum = 1000;

			toolStripNumericUpDownMovieSlowDown.NumericUpDownControl.Minimum = 0;
			toolStripNumericUpDownMovieSlowDown.NumericUpDownControl.Maximum = 1000;

			// The ROI trace chart shows only its Y-axis controls in its toolbar; the X-span,
			// exclude and select controls are hidden.
			RoiTraces = new MeaTraces();
			RoiTraces.ToolStripVisible = true;
			RoiTraces.ToolStripYAxisControlsVisible = true;
			RoiTraces.ToolStripXSpanControlVisible = false;
			RoiTraces.ToolStripExcludeControlVisible = false;
			RoiTraces.ToolStripSelectControlVisible = false;

			// Y axes are not rescaled automatically. Signal values and axes use separate time and
			// voltage units, and the signal and color-map voltage units given to SensorArray below
			// match these, so change them together.
			ZoomTrace = new Branelor.TChart.FastLine.FastLine(-1, FastLine.enStyle.Line);
			ZoomTrace.Dock = System.Windows.Forms.DockStyle.Fill;
			ZoomTrace.ToolStripStartStopControlsVisible = false;
			ZoomTrace.AutoAdjustYAxes = false;
			ZoomTrace.XAxisVisible = true;
			ZoomTrace.YAxisVisible = true;
			ZoomTrace.LegendVisible = false;
			ZoomTrace.Settings.SignalTimeUnit = new Unit(enUnit.Second, -6);
			ZoomTrace.Settings.XAxesUnit = new Unit(enUnit.Second, 0);
			ZoomTrace.Settings.SignalUnit = new Unit(enUnit.Volt, -9);
			ZoomTrace.Settings.YAxesUnit = new Unit(enUnit.Volt, -6);
			

			// Selection is limited to ROIs and a single site, and ROIs may be resized.
			// Nearest-neighbor interpolation keeps each sensor as a hard-edged block when the
			// bitmap is scaled.
			SensorArray = new SensorArrayView();
			SensorArray.ToolStripVisible = true;
			SensorArray.ToolStripRoiVisible = true;
			SensorArray.ToolStripThresholdVisible = true;
			SensorArray.ToolStripRangeVisible = true;
			SensorArray.ToolStripOpenSettingsDialogVisible = true;

			SensorArray.SensorSelection = MeaField.enSensorSelection.SensorRoisOnly;
			SensorArray.SiteSelection = MeaField.enSiteSelection.SingleSite;
			SensorArray.BitMapInterpolationMode = InterpolationMode.NearestNeighbor;
			SensorArray.EnableRoiResize = true;

			SensorArray.SignalUnit = new Unit(enUnit.Volt, -9);
			SensorArray.ColorMapUnit = new Unit(enUnit.Volt, -6);

			// splitContainer1 is split horizontally, so its top panel holds splitContainer2
			// (sensor array left, ROI traces right) and its bottom panel holds the zoom trace.
			splitContainer2.Panel1.Controls.Add(SensorArray);
			splitContainer2.Panel2.Controls.Add(RoiTraces);
			splitContainer1.Panel2.Controls.Add(ZoomTrace);
		}

		/// <summary>
		/// Only PlayMovie and Idle give the Start/Pause button a meaning; Disabled greys out the
		/// whole control.
		/// </summary>
		public enum enState { Idle, PlayMovie, Disabled };

		/// <summary>
		/// Carries one toolbar command to EvtControl subscribers.
		/// </summary>
		public class ControlEventArgs : EventArgs
		{
			public enCommand Command { get; private set; }

			public ControlEventArgs( enCommand command )
				: base()
			{
				Command = command;
			}
		}


		/// <summary>
		/// Carries the slow-down box value, cast to long.
		/// </summary>
		public class MovieSlowDownEventArgs : EventArgs
		{
			public long WaitDuration { get; private set; }

			public MovieSlowDownEventArgs( long waitDuration )
				: base()
			{
				WaitDuration = waitDuration;
			}
		}


		/// <summary>
		/// Carries the frames-per-step box value, cast to int.
		/// </summary>
		public class FramesPerSingleStepEventArgs : EventArgs
		{
			public int Frames { get; private set; }

			public FramesPerSingleStepEventArgs( int frames )
				: base()
			{
				Frames = frames;
			}
		}

		/// <summary>
		/// RangeOnOff and LoopMovie are sent as plain toggles; the view keeps no on/off state and
		/// shows it only when the owner calls SetToolbarButtonMovieRange or
		/// SetToolbarButtonRangeLoop.
		/// </summary>
		public enum enCommand { StartMovie, StopMovie, VideoRecording, BackwardStep, ForwardStep, RangeOnOff, LoopMovie, Export, Settings }


		#region BeginInvoke

		/// <summary>
		/// Each delegate lets its public method re-invoke itself on the UI thread with the same
		/// argument.
		/// </summary>
		delegate void DelegateSetMode( enProcessingMode mode );

		delegate void DelegateSetState( enState state );

		delegate void DelegateSetToolbarButtonMovieRange( bool on );

		delegate void DelegateSetToolbarButtonRangeLoop( bool on );

		delegate void DelegateSetToolbarFramesPerSingleStep( long framesPerSingleStep );

		delegate void DelegateSetToolbarMovieSlowDown( long waitBetweenMovieFrames );

		delegate void DelegateSetToolbarRecordMovie( bool on );
		#endregion BeginInvoke


		#region private members
		/// <summary>
		/// Set by SetMode and read only by SetState's Idle branch.
		/// </summary>
		private enProcessingMode mode;
		/// <summary>
		/// Starts as Disabled, so Start/Pause clicks send nothing until SetState sets Idle or
		/// PlayMovie.
		/// </summary>
		private enState state = enState.Disabled;
		#endregion private members


		#region public members
		public event Action<ControlEventArgs> EvtControl;

		public event Action<MovieSlowDownEventArgs> EvtMovieSlowDown;

		public event Action<FramesPerSingleStepEventArgs> EvtFramesPerSingleStep;

		public MeaTraces RoiTraces { get; private set; }

		public FastLine ZoomTrace { get; private set; }

		public SensorArrayView SensorArray { get; private set; }
		#endregion public members


		#region public methods
		/// <summary>
		/// Only stores the mode and leaves the toolbar unchanged; the mode takes effect at the next
		/// SetState call.
		/// </summary>
		public void SetMode(enProcessingMode mode)
		{
			// Invoke is synchronous, so a worker thread calling this waits until the UI thread has
			// run it.
			if( InvokeRequired )
			{
				Invoke( new DelegateSetMode( SetMode ), mode );
				return;
			}

			this.mode = mode;
		}


		/// <summary>
		/// Records the state that the Start/Pause handler reads, then enables or disables toolbar
		/// items to match.
		/// </summary>
		public void SetState( enState state )
		{
			if( InvokeRequired )
			{
				Invoke( new DelegateSetState( SetState ), state );
				return;
			}

			this.state = state;

			if( state == enState.PlayMovie )
			{
				Enabled = true;
				// During playback, only Start/Pause stays usable, and its image switches to pause.
				toolStripButtonMovieRecord.Enabled = false;
				toolStripButtonMovieSettings.Enabled = false;
				toolStripButtonStepBackward.Enabled = false;
				toolStripButtonStepForward.Enabled = false;
				toolStripNumericUpDownFramesPerStep.Enabled = false;
				toolStripButtonMovieSetRange.Enabled = false;
				toolStripButtonMovieLoop.Enabled = false;
				toolStripButtonSave.Enabled = false;

				toolStripButtonMovieStartPause.Enabled = true;
				toolStripButtonMovieStartPause.Image = Resources.CMOS_MEA_Control_pause_24;
			}
			else if( state == enState.Idle )
			{
				// Outside Direct mode, Idle changes nothing: Enabled, the item flags and the pause
				// image stay as the previous state left them.
				if( mode == enProcessingMode.Direct )
				{
					Enabled = true;
					toolStripButtonMovieStartPause.Enabled = true;
					toolStripButtonMovieRecord.Enabled = true;
					toolStripButtonMovieSettings.Enabled = true;
					toolStripButtonStepBackward.Enabled = true;
					toolStripButtonStepForward.Enabled = true;
					toolStripNumericUpDownFramesPerStep.Enabled = true;
					toolStripButtonMovieSetRange.Enabled = true;
					// Enabling the Save button does not show it, because the designer set it to
					// Visible = false.
					toolStripButtonSave.Enabled = true;
					toolStripButtonMovieLoop.Enabled = true;

					toolStripButtonMovieStartPause.Image = Resources.CMOS_MEA_Control_play_24;
				}
			}
			else if( state == enState.Disabled )
			{
				// Child items follow the control's Enabled, while their own flags keep the values
				// set by earlier calls.
				this.Enabled = false;
			}
		}

		public void SetToolbarButtonMovieRange( bool on )
		{
			if( InvokeRequired )
			{
				Invoke( new DelegateSetToolbarButtonMovieRange( SetToolbarButtonMovieRange ), on );
				return;
			}

			// Light green marks the option as on; SystemColors.Control matches the toolbar
			// background for off.
			if( on == true )
				toolStripButtonMovieSetRange.BackColor = System.Drawing.Color.LightGreen;
			else
				toolStripButtonMovieSetRange.BackColor = System.Drawing.SystemColors.Control;
		}

		public void SetToolbarButtonRangeLoop( bool on )
		{
			if( InvokeRequired )
			{
				Invoke( new DelegateSetToolbarButtonRangeLoop( SetToolbarButtonRangeLoop ), on );
				return;
			}

			if( on == true )
				toolStripButtonMovieLoop.BackColor = System.Drawing.Color.LightGreen;
			else
				toolStripButtonMovieLoop.BackColor = System.Drawing.SystemColors.Control;
		}

		public void SetToolbarFramesPerSingleStep( long framesPerSingleStep )
		{
			if( InvokeRequired )
			{
				Invoke( new DelegateSetToolbarFramesPerSingleStep( SetToolbarFramesPerSingleStep ), framesPerSingleStep );
				return;
			}

			// NumericUpDown throws ArgumentOutOfRangeException unless the value lies between 1 and
			// 1000, the range set in the constructor.
			toolStripNumericUpDownFramesPerStep.NumericUpDownControl.Value = framesPerSingleStep;
		}

		public void SetToolbarMovieSlowDown( long waitBetweenMovieFrames )
		{
			if( InvokeRequired )
			{
				Invoke( new DelegateSetToolbarMovieSlowDown( SetToolbarMovieSlowDown ), waitBetweenMovieFrames );
				return;
			}

			// The value must lie between 0 and 1000, or NumericUpDown throws.
			toolStripNumericUpDownMovieSlowDown.NumericUpDownControl.Value = waitBetweenMovieFrames;
		}

		public void SetToolbarRecordMovie( bool on )
		{
			if( InvokeRequired )
			{
				Invoke( new DelegateSetToolbarRecordMovie( SetToolbarRecordMovie ), on );
				return;
			}

			if( on == true )
				toolStripButtonMovieRecord.BackColor = System.Drawing.Color.LightGreen;
			else
				toolStripButtonMovieRecord.BackColor = System.Drawing.SystemColors.Control;
		}
		#endregion public methods


		#region private methods
		/// <summary>
		/// Raises EvtControl synchronously on the calling thread; with no subscribers, the command
		/// is dropped.
		/// </summary>
		private void SendCommand( enCommand command )
		{
			if( this.EvtControl != null )
				this.EvtControl( new ControlEventArgs( command ) );
		}
		#endregion private methods


		#region toolstrip handling


        private void OnToolStripButtonStepBackwardClick(object sender, EventArgs e)
        {
            SendCommand( enCommand.BackwardStep );
        }


        private void OnToolStripButtonStepForwardClick(object sender, EventArgs e)
        {
            SendCommand( enCommand.ForwardStep );
        }


        /// <summary>
        /// DecimalPlaces is 0, so the cast to int loses no fraction.
        /// </summary>
        private void OnToolStripNumericUpDownFramesPerStepValueChanged(object sender, EventArgs e)
        {
            if( this.EvtFramesPerSingleStep != null )
				this.EvtFramesPerSingleStep( new FramesPerSingleStepEventArgs( (int)toolStripNumericUpDownFramesPerStep.NumericUpDownControl.Value ) );
        }


		/// <summary>
		/// The click only asks for a change. The button image and state change when the owner calls
		/// SetState; in Disabled, no command is sent.
		/// </summary>
		private void OnToolStripButtonStartStopMovieClick(object sender, EventArgs e)
		{
			if( state == enState.PlayMovie )
				SendCommand( enCommand.StopMovie );
			else if( state == enState.Idle )
				SendCommand( enCommand.StartMovie );
		}


        private void OnToolStripButtonMovieRecordClick(object sender, EventArgs e)
        {
            SendCommand( enCommand.VideoRecording );
        }


        private void OnToolStripNumericUpDownMovieSlowDownValueChanged(object sender, EventArgs e)
        {
			if( EvtMovieSlowDown != null )
				EvtMovieSlowDown( new MovieSlowDownEventArgs( (long)toolStripNumericUpDownMovieSlowDown.NumericUpDownControl.Value ) );
        }


        private void OnToolStripButtonMovieSetRangeClick(object sender, EventArgs e)
        {
            SendCommand( enCommand.RangeOnOff );
        }


		private void OnToolStripButtonMovieLoopClick(object sender, EventArgs e)
		{
			SendCommand( enCommand.LoopMovie );
		}


		/// <summary>
		/// Wired to the Save button, which is hidden by the designer.
		/// </summary>
		private void OnToolStripButtonExportClick(object sender, EventArgs e)
		{
			SendCommand( enCommand.Export );
		}

        private void OnToolStripButtonVideoSettingsClick(object sender, EventArgs e)
        {
            SendCommand( enCommand.Settings );
        }
		#endregion toolstrip handling


		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// base.Dispose also disposes the child controls, including SensorArray, RoiTraces and
			// ZoomTrace added in the constructor.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.splitContainer2 = new System.Windows.Forms.SplitContainer();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.toolStripLabelFrames = new System.Windows.Forms.ToolStripLabel();
			this.toolStripNumericUpDownFramesPerStep = new Branelor.FormsTools.ToolStripNumericUpDown();
			this.toolStripSeparatorPlay = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripLabelSlowDown = new System.Windows.Forms.ToolStripLabel();
			this.toolStripNumericUpDownMovieSlowDown = new Branelor.FormsTools.ToolStripNumericUpDown();
			this.toolStripSeparatorRange = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripButtonStepBackward = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonStepForward = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonMovieStartPause = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonMovieSetRange = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonMovieLoop = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonMovieRecord = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonSave = new System.Windows.Forms.ToolStripButton();
			this.toolStripButtonMovieSettings = new System.Windows.Forms.ToolStripButton();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
			this.splitContainer2.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 31);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
			this.splitContainer1.Size = new System.Drawing.Size(728, 473);
			this.splitContainer1.SplitterDistance = 294;
			this.splitContainer1.TabIndex = 0;
			// 
			// splitContainer2
			// 
			this.splitContainer2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer2.Location = new System.Drawing.Point(0, 0);
			this.splitContainer2.Name = "splitContainer2";
			this.splitContainer2.Size = new System.Drawing.Size(728, 294);
			this.splitContainer2.SplitterDistance = 366;
			this.splitContainer2.TabIndex = 0;
			// 
			// toolStrip1
			// 
			this.toolStrip1.BackColor = System.Drawing.SystemColors.Control;
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonStepBackward,
            this.toolStripButtonStepForward,
            this.toolStripLabelFrames,
            this.toolStripNumericUpDownFramesPerStep,
            this.toolStripSeparatorPlay,
            this.toolStripButtonMovieStartPause,
            this.toolStripLabelSlowDown,
            this.toolStripNumericUpDownMovieSlowDown,
            this.toolStripSeparatorRange,
            this.toolStripButtonMovieSetRange,
            this.toolStripButtonMovieLoop,
            this.toolStripSeparator1,
            this.toolStripButtonMovieRecord,
            this.toolStripButtonSave,
            this.toolStripButtonMovieSettings});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(728, 31);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// toolStripLabelFrames
			// 
			this.toolStripLabelFrames.Name = "toolStripLabelFrames";
			this.toolStripLabelFrames.Size = new System.Drawing.Size(45, 28);
			this.toolStripLabelFrames.Text = "Frames";
			// 
			// toolStripNumericUpDownFramesPerStep
			// 
			this.toolStripNumericUpDownFramesPerStep.AutoSize = false;
			this.toolStripNumericUpDownFramesPerStep.DecimalPlaces = 0;
			this.toolStripNumericUpDownFramesPerStep.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.toolStripNumericUpDownFramesPerStep.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
			this.toolStripNumericUpDownFramesPerStep.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.toolStripNumericUpDownFramesPerStep.Name = "toolStripNumericUpDownFramesPerStep";
			this.toolStripNumericUpDownFramesPerStep.Size = new System.Drawing.Size(50, 28);
			this.toolStripNumericUpDownFramesPerStep.Text = "1";
			this.toolStripNumericUpDownFramesPerStep.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.toolStripNumericUpDownFramesPerStep.ValueChanged += new System.EventHandler(this.OnToolStripNumericUpDownFramesPerStepValueChanged);
			// 
			// toolStripSeparatorPlay
			// 
			this.toolStripSeparatorPlay.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
			this.toolStripSeparatorPlay.Name = "toolStripSeparatorPlay";
			this.toolStripSeparatorPlay.Size = new System.Drawing.Size(6, 31);
			// 
			// toolStripLabelSlowDown
			// 
			this.toolStripLabelSlowDown.Name = "toolStripLabelSlowDown";
			this.toolStripLabelSlowDown.Size = new System.Drawing.Size(66, 28);
			this.toolStripLabelSlowDown.Text = "Slow Down";
			// 
			// toolStripNumericUpDownMovieSlowDown
			// 
			this.toolStripNumericUpDownMovieSlowDown.AutoSize = false;
			this.toolStripNumericUpDownMovieSlowDown.DecimalPlaces = 0;
			this.toolStripNumericUpDownMovieSlowDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.toolStripNumericUpDownMovieSlowDown.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
			this.toolStripNumericUpDownMovieSlowDown.Minimum = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.toolStripNumericUpDownMovieSlowDown.Name = "toolStripNumericUpDownMovieSlowDown";
			this.toolStripNumericUpDownMovieSlowDown.Size = new System.Drawing.Size(50, 28);
			this.toolStripNumericUpDownMovieSlowDown.Text = "0";
			this.toolStripNumericUpDownMovieSlowDown.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.toolStripNumericUpDownMovieSlowDown.ValueChanged += new System.EventHandler(this.OnToolStripNumericUpDownMovieSlowDownValueChanged);
			// 
			// toolStripSeparatorRange
			// 
			this.toolStripSeparatorRange.Margin = new System.Windows.Forms.Padding(5, 0, 5, 0);
			this.toolStripSeparatorRange.Name = "toolStripSeparatorRange";
			this.toolStripSeparatorRange.Size = new System.Drawing.Size(6, 31);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 31);
			// 
			// toolStripButtonStepBackward
			// 
			this.toolStripButtonStepBackward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonStepBackward.Image = global::Branelor.CMOS.RawDataExplorer.Properties.Resources.CMOS_MEA_Control_step_backward_24;
			this.toolStripButtonStepBackward.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripButtonStepBackward.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonStepBackward.Name = "toolStripButtonStepBackward";
			this.toolStripButtonStepBackward.Size = new System.Drawing.Size(28, 28);
			this.toolStripButtonStepBackward.Text = "Step Backward";
			this.toolStripButtonStepBackward.Click += new System.EventHandler(this.OnToolStripButtonStepBackwardClick);
			// 
			// toolStripButtonStepForward
			// 
			this.toolStripButtonStepForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonStepForward.Image = global::Branelor.CMOS.RawDataExplorer.Properties.Resources.CMOS_MEA_Control_step_forward_24;
			this.toolStripButtonStepForward.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripButtonStepForward.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonStepForward.Name = "toolStripButtonStepForward";
			this.toolStripButtonStepForward.Size = new System.Drawing.Size(28, 28);
			this.toolStripButtonStepForward.Text = "Step Forward";
			this.toolStripButtonStepForward.Click += new System.EventHandler(this.OnToolStripButtonStepForwardClick);
			// 
			// toolStripButtonMovieStartPause
			// 
			this.toolStripButtonMovieStartPause.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonMovieStartPause.Image = global::Branelor.CMOS.RawDataExplorer.Properties.Resources.CMOS_MEA_Control_play_24;
			this.toolStripButtonMovieStartPause.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripButtonMovieStartPause.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonMovieStartPause.Name = "toolStripButtonMovieStartPause";
			this.toolStripButtonMovieStartPause.Size = new System.Drawing.Size(28, 28);
			this.toolStripButtonMovieStartPause.Text = "Start/Pause Movie";
			this.toolStripButtonMovieStartPause.Click += new System.EventHandler(this.OnToolStripButtonStartStopMovieClick);
			// 
			// toolStripButtonMovieSetRange
			// 
			this.toolStripButtonMovieSetRange.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonMovieSetRange.Image = global::Branelor.CMOS.RawDataExplorer.Properties.Resources.CMOS_MEA_Control_range_24;
			this.toolStripButtonMovieSetRange.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripButtonMovieSetRange.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonMovieSetRange.Name = "toolStripButtonMovieSetRange";
			this.toolStripButtonMovieSetRange.Size = new System.Drawing.Size(28, 28);
			this.toolStripButtonMovieSetRange.Text = "Set Movie Range";
			this.toolStripButtonMovieSetRange.Click += new System.EventHandler(this.OnToolStripButtonMovieSetRangeClick);
			// 
			// toolStripButtonMovieLoop
			// 
			this.toolStripButtonMovieLoop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonMovieLoop.Image = global::Branelor.CMOS.RawDataExplorer.Properties.Resources.CMOS_MEA_Control_restart_24;
			this.toolStripButtonMovieLoop.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripButtonMovieLoop.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonMovieLoop.Name = "toolStripButtonMovieLoop";
			this.toolStripButtonMovieLoop.Size = new System.Drawing.Size(28, 28);
			this.toolStripButtonMovieLoop.Text = "Loop Movie";
			this.toolStripButtonMovieLoop.Click += new System.EventHandler(this.OnToolStripButtonMovieLoopClick);
			// 
			// toolStripButtonMovieRecord
			// 
			this.toolStripButtonMovieRecord.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonMovieRecord.Image = global::Branelor.CMOS.RawDataExplorer.Properties.Resources.CMOS_MEA_Control_record_24;
			this.toolStripButtonMovieRecord.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripButtonMovieRecord.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonMovieRecord.Name = "toolStripButtonMovieRecord";
			this.toolStripButtonMovieRecord.Size = new System.Drawing.Size(28, 28);
			this.toolStripButtonMovieRecord.Text = "Record Video";
			this.toolStripButtonMovieRecord.Click += new System.EventHandler(this.OnToolStripButtonMovieRecordClick);
			// 
			// toolStripButtonSave
			// 
			this.toolStripButtonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonSave.Image = global::Branelor.CMOS.RawDataExplorer.Properties.Resources.CMOS_MEA_Control_save;
			this.toolStripButtonSave.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripButtonSave.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonSave.Name = "toolStripButtonSave";
			this.toolStripButtonSave.Size = new System.Drawing.Size(28, 28);
			this.toolStripButtonSave.Text = "toolStripButton1";
			this.toolStripButtonSave.ToolTipText = "Export Data";
			this.toolStripButtonSave.Visible = false;
			this.toolStripButtonSave.Click += new System.EventHandler(this.OnToolStripButtonExportClick);
			// 
			// toolStripButtonMovieSettings
			// 
			this.toolStripButtonMovieSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.toolStripButtonMovieSettings.Image = global::Branelor.CMOS.RawDataExplorer.Properties.Resources.CMOS_MEA_Control_settings;
			this.toolStripButtonMovieSettings.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.toolStripButtonMovieSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.toolStripButtonMovieSettings.Name = "toolStripButtonMovieSettings";
			this.toolStripButtonMovieSettings.Size = new System.Drawing.Size(28, 28);
			this.toolStripButtonMovieSettings.Text = "Open Settings Dialog";
			this.toolStripButtonMovieSettings.Click += new System.EventHandler(this.OnToolStripButtonVideoSettingsClick);
			// 
			// ExplorerView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.toolStrip1);
			this.Name = "ExplorerView";
			this.Size = new System.Drawing.Size(728, 504);
			this.splitContainer1.Panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
			this.splitContainer1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
			this.splitContainer2.ResumeLayout(false);
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// InitializeComponent never assigns this, so it stays null, which is why Dispose checks
		/// it.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.SplitContainer splitContainer1;
		private System.Windows.Forms.SplitContainer splitContainer2;
		private System.Windows.Forms.ToolStripButton toolStripButtonMovieStartPause;
		private Branelor.FormsTools.ToolStripNumericUpDown toolStripNumericUpDownMovieSlowDown;
		private System.Windows.Forms.ToolStripButton toolStripButtonStepBackward;
		private System.Windows.Forms.ToolStripButton toolStripButtonStepForward;
		private System.Windows.Forms.ToolStripLabel toolStripLabelFrames;
		private Branelor.FormsTools.ToolStripNumericUpDown toolStripNumericUpDownFramesPerStep;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparatorPlay;
		private System.Windows.Forms.ToolStripButton toolStripButtonMovieRecord;
		private System.Windows.Forms.ToolStripLabel toolStripLabelSlowDown;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparatorRange;
		private System.Windows.Forms.ToolStripButton toolStripButtonMovieSetRange;
		private System.Windows.Forms.ToolStripButton toolStripButtonMovieLoop;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton toolStripButtonSave;
		private System.Windows.Forms.ToolStripButton toolStripButtonMovieSettings;
		#endregion
	}
}
