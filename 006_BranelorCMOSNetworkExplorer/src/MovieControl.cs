/*
 * Hosts a sensor-array view in the upper pane and a signal trace in the lower pane, under a
 * toolbar for stepping, playing, looping and recording a movie. The toolbar does not drive
 * playback itself: button clicks become enCommand values raised through EvtControl, and the two
 * spinners raise EvtFramesPerSingleStep and EvtMovieSlowDown. The owner responds by calling
 * SetState, which stores the state and enables or disables toolbar items, and the start/pause
 * handler later reads that stored state to choose between starting and stopping. Each public
 * setter re-enters itself through Invoke, so it may be called from a non-UI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Branelor.CMOS.GuiTools;
using Branelor.CMOS.NetworkExplorer.Properties;
using Branelor.DataStream;
using Branelor.TChart.FastLine;

namespace Branelor.CMOS.NetworkExplorer
{
    public partial class MovieControl : UserControl
    {
        /// <summary>
        /// Set from outside through SetState; each value selects which toolbar items are usable.
        /// </summary>
        public enum enState
        {
            Idle = 0,
            Disabled = 1,
            PlayMovie = 2,
            RecorderArmed = 3,
            RecordVideo = 4
        }
        /// <summary>
        /// Raised to the owner through EvtControl; the control never acts on these itself.
        /// </summary>
        public enum enCommand
        {
            StartMovie = 0,
            StopMovie = 1,
            RecordVideo = 2,
            BackwardStep = 3,
            ForwardStep = 4,
            LoopMovie = 5
        }
        public class ControlEventArgs : EventArgs
        {
            public enCommand Command { get; private set; }
            public ControlEventArgs(enCommand command) { Command = command; }
        }
        public event Action<ControlEventArgs> EvtControl;
        public SensorArrayView SensorArray { get; private set; }
        /// <summary>
        /// Last value passed to SetState, read by the start/pause handler; starts as Idle.
        /// </summary>
        enState state = enState.Idle;

        public MovieControl()
        {
            InitializeComponent();

            // The limits are set on the inner NumericUpDown, giving 1 to 1000 frames per step,
            // while the slow-down spinner below allows 0 to 1000.
            toolStripNumericUpDownFramesPerStep.NumericUpDownControl.Minimum = 1;
            toolStripNumericUpDownFramesPerStep.NumericUpDownControl.Maximum = 1000;

            toolStripNumericUpDownMovieSlowDown.NumericUpDownControl.Minimum = 0;
            toolStripNumericUpDownMovieSlowDown.NumericUpDownControl.Maximum = 1000;

            // The array signal is in nanovolts (exponent -9), and its colour map is scaled in
            // microvolts (exponent -6).
            SensorArray = new SensorArrayView();
            SensorArray.SensorSelection = MeaField.enSensorSelection.Electrodes;
            SensorArray.SiteSelection = MeaField.enSiteSelection.AllSites;
            SensorArray.SettoolStripRangeDecimalPlaces(1);
            SensorArray.ToolStripVisible = true;
            SensorArray.ToolStripRoiVisible = true;
            SensorArray.ToolStripThresholdVisible = true;
            SensorArray.ToolStripRangeVisible = true;
            SensorArray.ToolStripOpenSettingsDialogVisible = true;
            SensorArray.SignalUnit = new Unit(enUnit.V, -9);
            SensorArray.ColorMapUnit = new Unit(enUnit.V, -6);
            SensorArray.SettingsRois.DefaultRoiCursor.ShowCrossHairLines = false;

            // Sample times in microseconds are plotted on a millisecond axis, and nanovolt signals
            // on a microvolt axis; AutoAdjustYAxes is off, so the y range does not follow the
            // data.
            SensorTrace = new FastLine(0, FastLine.enStyle.Compact);
            SensorTrace.Dock = DockStyle.Fill;
            SensorTrace.ToolStripStartStopControlsVisible = false;
            SensorTrace.AutoAdjustYAxes = false;
            SensorTrace.XAxisVisible = true;
            SensorTrace.YAxisVisible = true;
            SensorTrace.LegendVisible = false;
            SensorTrace.Settings.SignalTimeUnit = new Unit(enUnit.s, -6);
            SensorTrace.Settings.XAxesUnit = new Unit(enUnit.s, -3);
            SensorTrace.Settings.SignalUnit = new Unit(enUnit.V, -9);
            SensorTrace.Settings.YAxesUnit = new Unit(enUnit.V, -6);

            // With horizontal orientation, Panel1 is the upper pane and Panel2 the lower one.
            splitContainer1.Panel1.Controls.Add(SensorArray);
            splitContainer1.Panel2.Controls.Add(SensorTrace);
        }

        public FastLine SensorTrace { get; private set; }

        private delegate void DelegateSetState(enState state);
        /// <summary>
        /// Invoke is synchronous, so the caller waits until the UI thread has applied the state;
        /// the field is stored before the buttons change so a click handled afterwards sees the new
        /// state.
        /// </summary>
        public void SetState(enState state)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetState(SetState), new object[] { state });
            }
            else
            {
                this.state = state;
                // Playing shows the stop icon; only start/pause and the slow-down spinner stay
                // usable, so the frame delay can still be changed during playback.
                if (state == enState.PlayMovie)
                {
                    toolStripButtonMovieStartPause.Image = Resources.CMOS_MEA_Control_stop_24;
                    toolStripButtonMovieStartPause.Enabled = true;
                    toolStripButtonMovieRecord.Enabled = false;
                    toolStripButtonStepBackward.Enabled = false;
                    toolStripButtonStepForward.Enabled = false;
                    toolStripNumericUpDownFramesPerStep.Enabled = false;
                    toolStripButtonMovieLoop.Enabled = false;
                }
                else if (state == enState.Idle)
                {
                    // Idle and Disabled also reset the record button colour, which RecorderArmed
                    // turned green.
                    toolStripButtonMovieStartPause.Image = Resources.CMOS_MEA_Control_play_24;
                    toolStripButtonMovieStartPause.Enabled = true;
                    toolStripButtonMovieRecord.BackColor = SystemColors.Control;
                    toolStripButtonMovieRecord.Enabled = true;
                    toolStripButtonStepBackward.Enabled = true;
                    toolStripButtonStepForward.Enabled = true;
                    toolStripNumericUpDownFramesPerStep.Enabled = true;
                    toolStripNumericUpDownMovieSlowDown.Enabled = true;
                    toolStripButtonMovieLoop.Enabled = true;
                }
                else if (state == enState.Disabled)
                {
                    toolStripButtonMovieStartPause.Image = Resources.CMOS_MEA_Control_play_24;
                    toolStripButtonMovieStartPause.Enabled = false;
                    toolStripButtonMovieRecord.BackColor = SystemColors.Control;
                    toolStripButtonMovieRecord.Enabled = false;
                    toolStripButtonStepBackward.Enabled = false;
                    toolStripButtonStepForward.Enabled = false;
                    toolStripNumericUpDownFramesPerStep.Enabled = false;
                    toolStripNumericUpDownMovieSlowDown.Enabled = false;
                    toolStripButtonMovieLoop.Enabled = false;
                }
                else if (state == enState.RecorderArmed)
                {
                    // RecorderArmed does not change the start/pause icon, which keeps whatever the
                    // previous state set; pressing it here sends StartMovie.
                    toolStripButtonMovieStartPause.Enabled = true;
                    toolStripButtonMovieRecord.BackColor = Color.LightGreen;
                    toolStripButtonMovieRecord.Enabled = true;
                    toolStripButtonStepBackward.Enabled = false;
                    toolStripButtonStepForward.Enabled = false;
                    toolStripNumericUpDownFramesPerStep.Enabled = false;
                    toolStripNumericUpDownMovieSlowDown.Enabled = false;
                    toolStripButtonMovieLoop.Enabled = false;
                }
                else if (state == enState.RecordVideo)
                {
                    // The record button colour is not reset here, so it stays green if the control
                    // came through RecorderArmed, until Idle or Disabled.
                    toolStripButtonMovieStartPause.Enabled = true;
                    toolStripButtonMovieRecord.Enabled = false;
                    toolStripButtonStepBackward.Enabled = false;
                    toolStripButtonStepForward.Enabled = false;
                    toolStripNumericUpDownFramesPerStep.Enabled = false;
                    toolStripNumericUpDownMovieSlowDown.Enabled = false;
                    toolStripButtonMovieLoop.Enabled = false;
                }
            }
        }

        private delegate void DelegateSetToolbarButtonRangeLoop(bool on);
        /// <summary>
        /// Only sets the loop button highlight; the loop setting itself is kept by whoever handles
        /// the LoopMovie command.
        /// </summary>
        public void SetToolbarButtonRangeLoop(bool on)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetToolbarButtonRangeLoop(SetToolbarButtonRangeLoop), new object[] { on });
            }
            else
            {
                if (on)
                {
                    toolStripButtonMovieLoop.BackColor = Color.LightGreen;
                }
                else
                {
                    toolStripButtonMovieLoop.BackColor = SystemColors.Control;
                }
            }
        }

        private delegate void DelegateSetToolbarFramesPerSingleStep(long framesPerSingleStep);
        /// <summary>
        /// Setting Value to something other than the current value raises ValueChanged, which fires
        /// EvtFramesPerSingleStep back to subscribers; NumericUpDown throws
        /// ArgumentOutOfRangeException for values outside 1 to 1000.
        /// </summary>
        public void SetToolbarFramesPerSingleStep(long framesPerSingleStep)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetToolbarFramesPerSingleStep(SetToolbarFramesPerSingleStep), new object[] { framesPerSingleStep });
            }
            else
            {
                toolStripNumericUpDownFramesPerStep.NumericUpDownControl.Value = framesPerSingleStep;
            }
        }

        private delegate void DelegateSetToolbarMovieSlowDown(long waitBetweenMovieFrames);
        /// <summary>
        /// As with frames per step, a changed value fires EvtMovieSlowDown, and values outside 0 to
        /// 1000 throw.
        /// </summary>
        public void SetToolbarMovieSlowDown(long waitBetweenMovieFrames)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetToolbarMovieSlowDown(SetToolbarMovieSlowDown), new object[] { waitBetweenMovieFrames });
            }
            else
            {
                toolStripNumericUpDownMovieSlowDown.NumericUpDownControl.Value = waitBetweenMovieFrames;
            }
        }

        /// <summary>
        /// With no subscriber, the command is dropped without effect.
        /// </summary>
        private void SendCommand(enCommand command)
        {
            EvtControl?.Invoke(new ControlEventArgs(command));
        }

        public class MovieSlowDownEventArgs : EventArgs
        {
            public long WaitDuration { get; private set; }
            public MovieSlowDownEventArgs(long waitDuration) { WaitDuration = waitDuration; }
        }
        /// <summary>
        /// Carries the slow-down spinner value unchanged, from 0 to 1000.
        /// </summary>
        public event Action<MovieSlowDownEventArgs> EvtMovieSlowDown;

        public class FramesPerSingleStepEventArgs : EventArgs
        {
            public int Frames { get; private set; }
            public FramesPerSingleStepEventArgs(int frames) { Frames = frames; }
        }
        /// <summary>
        /// Carries the frames-per-step spinner value, from 1 to 1000.
        /// </summary>
        public event Action<FramesPerSingleStepEventArgs> EvtFramesPerSingleStep;

        private void OnToolStripButtonStepBackwardClick(object sender, EventArgs e)
        {
            SendCommand(enCommand.BackwardStep);
        }

        private void OnToolStripButtonStepForwardClick(object sender, EventArgs e)
        {
            SendCommand(enCommand.ForwardStep);
        }

        private void OnToolStripNumericUpDownFramesPerStepValueChanged(object sender, EventArgs e)
        {
            // DecimalPlaces is 0, so the value is integral and the int cast loses nothing.
            EvtFramesPerSingleStep?.Invoke(new FramesPerSingleStepEventArgs((int)toolStripNumericUpDownFramesPerStep.NumericUpDownControl.Value));
        }
        private void OnToolStripButtonStartStopMovieClick(object sender, EventArgs e)
        {
            // One button toggles by state: PlayMovie or RecordVideo sends StopMovie, Idle or
            // RecorderArmed sends StartMovie, and Disabled sends nothing.
            if(state == enState.PlayMovie || state == enState.RecordVideo)
            {
                SendCommand(enCommand.StopMovie);
            }
            else if(state == enState.Idle || state == enState.RecorderArmed)
            {
                SendCommand(enCommand.StartMovie);
            }
        }
        private void OnToolStripButtonMovieRecordClick(object sender, EventArgs e)
        {
            // Sent in every state where the button is enabled; arming, recording and disarming are
            // left to the owner.
            SendCommand(enCommand.RecordVideo);
        }
        private void OnToolStripNumericUpDownMovieSlowDownValueChanged(object sender, EventArgs e)
        {
            EvtMovieSlowDown?.Invoke(new MovieSlowDownEventArgs((long)toolStripNumericUpDownMovieSlowDown.NumericUpDownControl.Value));

        }
        /// <summary>
        /// Only emits the command; the highlight changes when the owner calls
        /// SetToolbarButtonRangeLoop.
        /// </summary>
        private void OnToolStripButtonMovieLoopClick(object sender, EventArgs e)
        {
            SendCommand(enCommand.LoopMovie);
        }
    }
}
