/*
 * Shows one sorted neuron unit in a user control: its statistics, waveform cutouts, peak-amplitude
 * histogram, source signal, ROI overlay bitmap and tags. Dragging the threshold cursor in the
 * histogram or the source plot writes the threshold into the unit's peaks, sets flags and raises
 * EvtUpdateNeeded. A 200 ms timer then recomputes the waveforms and raster on a worker thread.
 * Once the left button is released, the timer copies the moved cursor to the other plot.
 * Initialize must run before any cursor, overlay or tag call, since those read the unit and
 * settings it stores. Tag edits are only requested through events; the owner applies them by
 * calling AddTag or RemoveTag.
 */
using System;
using System.Windows.Forms;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using System.Globalization;
using System.Threading.Tasks;
using Branelor.CMOS.SpikeSorter.Utils;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
	public partial class UnitPanel : UserControl
	{
		#region members
		public int Index { get; set; }
		private NeuronUnit unit;
		private AmplitudeHistogramControl histogramControl;
		private SourceSignalControl sourceControl;
		private IWaveformPlotControl waveformControl;
		private System.Timers.Timer updateTimer;
		/// <summary>
		/// Written by the cursor handlers and read and cleared by the timer tick; set again when an
		/// update has to be deferred.
		/// </summary>
		private volatile bool needsUpdate = false;
		/// <summary>
		/// Records which plot's cursor was dragged last, so the timer copies its position to the
		/// other plot and not the reverse.
		/// </summary>
		private volatile bool histogramCursorMoving = false;
		private volatile bool sourceCursorMoving = false;
		private OverlayCreator overlayCreator;
        private OverlayCreator.enOverlay currentOverlay;
        private SettingsCMOSMea meaSettings;
        private bool drawSource;
        public bool DrawSource
        {
            get { return drawSource; }
            set
            {
                // In the constructor, DrawSource is assigned before sourceControl exists, so only
                // the field and the button change there.
                if (sourceControl != null)
                {
                    // Drawing starts only on an off-to-on change. Setting true while already true
                    // leaves the plot as it is.
                    if (!drawSource && value && unit != null)
                    {
                        sourceControl.DrawSourceAsync(unit);
                    }
                    else if (!value)
                    {
                        sourceControl.ClearSourceSignal();
                    }
                    sourceControl.DrawSourceSignal = value;
                }
                drawSource = value;
                UpdateShowHideSignalButton();
            }
        }
        private double aspectRatioOverlay = 1;

        public event EventHandler<UpdateNeededEventArgs> EvtUpdateNeeded;
        public event EventHandler<TagEventArgs> EvtAddTag;
        public event EventHandler<TagEventArgs> EvtRemoveTag;
        #endregion

        public class UpdateNeededEventArgs : EventArgs
        {
            public UpdateNeededEventArgs(int index)
            {
                Index = index;
            }

            public int Index { get; set; }
        }

        /// <summary>
        /// ID carries the panel's Index, not a unit identifier; Tag is filled only for removal
        /// requests.
        /// </summary>
        public class TagEventArgs : EventArgs
        {
            public TagEventArgs(int id)
            {
                ID = id;
            }

            public int ID { get; set; }
            public string Tag { get; set; }
        }

        #region init
        public UnitPanel()
		{
			InitializeComponent();
			DrawSource = true;
			histogramControl = new AmplitudeHistogramControl();
			histogramControl.Dock = DockStyle.Fill;
			histogramControl.EvtCursorMoved += OnHistogramCursorChange;

            sourceControl = new SourceSignalControl();
			sourceControl.EvtCursorMoved += OnSourceCursorChange;
            sourceControl.Dock = DockStyle.Fill;

			overlayCreator = new OverlayCreator();
			overlayCreator.EvtNewMap += OnNewMap;

			waveformControl = new WaveformMeaTraceControl();
			waveformControl.Control.Dock = DockStyle.Fill;
			groupBoxCutouts.Controls.Add(waveformControl.Control);
			groupBoxAmplitudeHistogram.Controls.Add(histogramControl);
			groupBoxSource.Controls.Add(sourceControl);
			// Moves the tool strip to the back of the z-order after the source control is added,
			// so docking lays out the strip before the filled source plot.
			toolStrip.SendToBack();
			updateTimer = new System.Timers.Timer();
			updateTimer.Interval = 200;
			// Elapsed is subscribed after Start, which works because the first tick comes only
			// after the 200 ms interval.
			updateTimer.SynchronizingObject = this;
			updateTimer.Start();
			updateTimer.Elapsed += OnTimerElapsed;
		}

		private void OnNewMap(object sender, OverlayCreator.OverlayEventArgs e)
		{
			// Disposes the previous bitmap before replacing it, so repeated regenerations do not
			// pile up undisposed images; the picture box then holds the new one.
			if (pictureBoxUnitBitmap.BackgroundImage != null)
			{
				pictureBoxUnitBitmap.BackgroundImage.Dispose();
			}

			pictureBoxUnitBitmap.BackgroundImage = e.Bitmap;
		}

		/// <summary>
		/// Runs on the UI thread, because the timer's SynchronizingObject is set to this panel.
		/// The timer is stopped on entry and restarted at the end so that ticks never
		/// overlap, even while the await below is pending.
		/// </summary>
		private async void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			updateTimer.Stop();

            if (needsUpdate)
            {
                needsUpdate = false;
                // While Ctrl is held, the recompute is skipped and the flag is restored, so the
                // tick after Ctrl is released retries it.
                if (!ModifierKeys.HasFlag(Keys.Control))
                {
                    await Task.Run(() =>
                    {
                        waveformControl.UpdateWaveforms();
                        sourceControl.UpdateRaster(unit);
                    });

                    // Runs back on the UI thread after the await, once both the waveforms and the
                    // raster are updated.
                    sourceControl.Invalidate();
                }
                else
                {
                    needsUpdate = true; //update later
                }
            }
            else if (histogramCursorMoving || sourceCursorMoving)
			{
				if (!LeftMouseButtonIsPressed())
				{
					if (histogramCursorMoving)
					{
						sourceControl.CursorPosition = histogramControl.CursorPosition;
					}
					else if (sourceCursorMoving)
					{
						histogramControl.CursorPosition = sourceControl.CursorPosition;
					}
					histogramCursorMoving = false;
					sourceCursorMoving = false;
					sourceControl.SetCursorActive(true);
					histogramControl.SetCursorActive(true);
					sourceControl.Invalidate();
					histogramControl.Invalidate();
				}
			}
			
			updateTimer.Start();
		}

		private static bool LeftMouseButtonIsPressed()
		{
			return (MouseButtons & MouseButtons.Left) != 0;
		}

        public void Initialize(NeuronUnit unit, long duration, int index, SettingsCMOSMea meaSettings)
        {
            // Stops the timer so that no tick runs against a half-updated unit; it is restarted
            // below once the new unit is in place.
            updateTimer.Stop();
            UpdateUnitInfo(unit, index, unit.Row, unit.Column);
            Index = index;
            this.unit = unit;
            this.meaSettings = meaSettings;
            // UpdateTags, InitializeOverlay and DrawOverlay read this.unit and this.meaSettings,
            // so they must come after these assignments.
            UpdateTags();
            sourceControl.SetDuration(duration);
            histogramControl.SetCursorActive(false);
            sourceControl.SetCursorActive(false);
            waveformControl.Initialize(unit, unit.Peaks.Tick);
            waveformControl.DrawWaveforms();
            histogramControl.DrawHistogram(unit);

            if (DrawSource)
            {
                sourceControl.DrawSourceAsync(unit);
            }
            else
            {
                sourceControl.UpdateRaster(unit);
            }

            // Aligns the source cursor with the histogram's. The flag makes the first tick after
            // mouse release sync and reactivate both cursors again.
            sourceControl.CursorPosition = histogramControl.CursorPosition;
            histogramCursorMoving = true;
            updateTimer.Start();
            histogramControl.SetCursorActive(true);
            sourceControl.SetCursorActive(true);
            histogramControl.Invalidate();
            waveformControl.Control.Invalidate();
            sourceControl.Invalidate();
            InitializeOverlay();
            DrawOverlay();
        }
        #endregion

        #region Overlay

        private void InitializeOverlay()
        {
            overlayCreator.Initialize(meaSettings);
            // Builds the bounding box of the ROI sensors. An empty ROI makes the LINQ Min call
            // throw InvalidOperationException.
            HashSet<Point2> roiSensors = unit.Roi.GetSensors();
            List<int> cols = roiSensors.Select(x => x.X).ToList();
            List<int> rows = roiSensors.Select(x => x.Y).ToList();
            int minCol = cols.Min();
            int minRow = rows.Min();
            int widthRoi = cols.Max() - minCol + 1;
            int heightRoi = rows.Max() - minRow + 1;
            aspectRatioOverlay = (double)widthRoi/ (double)heightRoi;
            // Example: columns 10 to 14 and rows 20 to 21 give 5 by 2, a ratio of 2.5. With a
            // height of 80, the width becomes ceil(82 * 2.5) = 205.
            pictureBoxUnitBitmap.Width = (int)Math.Ceiling((pictureBoxUnitBitmap.Height + 2) * aspectRatioOverlay);
        }

        private void DrawOverlay()
        {
            // Uses currentOverlay, which holds the enum's default value until UpdateUnitOverlay is
            // called. The bitmap is shown only when it arrives through EvtNewMap.
            overlayCreator.GenerateUnitOverlay(currentOverlay, unit, pictureBoxUnitBitmap.Width - 2, pictureBoxUnitBitmap.Height - 2);
        }
        #endregion

        #region info
        private void UpdateUnitInfo(NeuronUnit unit, int index, int row, int col)
		{
			labelChannel.Text = unit.SensorID.ToString();
			// Shows the zero-based index as one-based, so index 0 displays "1". The coordinate is
			// printed as (column,row).
			labelIndex.Text = (index + 1).ToString();
            labelCoord.Text = "(" + col.ToString() + "," + row.ToString() + ")";
			labelIsoIBg.Text = DoubleToString(unit.IsoIBg, 4);
			labelIsoINN.Text = DoubleToString(unit.IsoINN, 4);
			labelKurtosis.Text = DoubleToString(unit.Kurtosis, 4);
			labelRSTD.Text = DoubleToString(unit.RSTD, 4);
			labelSNR.Text = DoubleToString(unit.SNR, 4);
			labelSep.Text = DoubleToString(unit.Separability, 4);
			labelSkewness.Text = DoubleToString(unit.Skewness, 4);
		}

		private string DoubleToString(double originalDouble, int decimalPlaces)
		{
			// Rounds half away from zero and formats with the invariant culture, so the decimal
			// separator is always a period. For example, 2.71828 becomes "2.7183". Trailing zeros
			// are not padded, so 1.5 stays "1.5".
			return Math.Round(originalDouble, decimalPlaces, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
		}
        #endregion

        #region cursor handling

        private void OnHistogramCursorChange(object sender, CursorMovedEventArgs e)
		{
			// The threshold is written straight into the unit's peaks. The other plot's cursor is
			// deactivated until the timer syncs it after the drag.
			unit.Peaks.Threshold = e.CursorPosition;
			histogramCursorMoving = true;
			sourceControl.SetCursorActive(false);
			needsUpdate = true;
			EvtUpdateNeeded?.Invoke(this, new UpdateNeededEventArgs(Index));
		}

		private void OnSourceCursorChange(object sender, CursorMovedEventArgs e)
		{
            unit.Peaks.Threshold = e.CursorPosition;
            sourceCursorMoving = true;
			histogramControl.SetCursorActive(false);
			needsUpdate = true;
			EvtUpdateNeeded?.Invoke(this, new UpdateNeededEventArgs(Index));
		}
        #endregion

        #region Colormap
        public void UpdateUnitOverlay(OverlayCreator.enOverlay overlay)
        {
            // Stores the overlay choice so that later colormap changes regenerate the same overlay
            // kind.
            currentOverlay = overlay;
            overlayCreator.GenerateUnitOverlay(overlay, unit, pictureBoxUnitBitmap.Width - 2, pictureBoxUnitBitmap.Height - 2);
        }

        public void UpdateUnitColormap(IxvoVex.enMapColor colorMap)
        {
            overlayCreator.SetColormap(colorMap);
            overlayCreator.GenerateUnitOverlay(currentOverlay, unit, pictureBoxUnitBitmap.Width - 2, pictureBoxUnitBitmap.Height - 2);
        }

        public void UpdateUnitColormapInverted(bool inverted)
        {
            overlayCreator.SetColormapInverted(inverted);
            overlayCreator.GenerateUnitOverlay(currentOverlay, unit, pictureBoxUnitBitmap.Width - 2, pictureBoxUnitBitmap.Height - 2);
        }
        #endregion

        #region Tags

        private void UpdateTags()
        {
            // Unsubscribes every existing tag control before clearing the panel, so the removed
            // controls no longer call OnDeleteTag.
            foreach (var control in flowLayoutPanelTags.Controls)
            {
                if (control is TagControl)
                {
                    ((TagControl)control).EvtDeleteTag -= OnDeleteTag;
                }
            }
            flowLayoutPanelTags.Controls.Clear();
            foreach (var tag in unit.Tags)
            {
                AddTag(tag);
            }
        }

        private void OnButtonAddTagClick(object sender, EventArgs e)
        {
            // The panel adds nothing itself; the listener decides on the tag and calls AddTag.
            EvtAddTag?.Invoke(this, new TagEventArgs(Index));
        }

        public void AddTag(string tag)
        {
            TagControl tagControl = new TagControl(tag);
            tagControl.EvtDeleteTag += OnDeleteTag;
            flowLayoutPanelTags.Controls.Add(tagControl);
        }

        public void RemoveTag(string tag)
        {
            Control toRemove = null;
            // Matches on each control's Tag value. Only one control is removed, and if several
            // match it is the last one.
            foreach (var control in flowLayoutPanelTags.Controls)
            {
                if (control is TagControl)
                {
                    TagControl tagControl = (TagControl)control;
                    if ((string)(tagControl.Tag) == tag)
                    {
                        toRemove = tagControl;
                    }
                }
            }
            if (toRemove != null)
            {
                ((TagControl)toRemove).EvtDeleteTag -= OnDeleteTag;
                flowLayoutPanelTags.Controls.Remove(toRemove);
            }
        }

        private void OnDeleteTag(object sender, TagControl.TagDeleteEventArgs e)
        {
            // Only raises a request; the control stays until the owner calls RemoveTag with the
            // same string.
            TagEventArgs tea = new TagEventArgs(Index);
            tea.Tag = e.Tag;
            EvtRemoveTag?.Invoke(this, tea);
        }
        #endregion

        private void OnToolStripButtonShowHideSignalClick(object sender, EventArgs e)
        {
            DrawSource = !DrawSource;
        }

        private void UpdateShowHideSignalButton()
        {
            // The button describes what the next click will do: "Hide" while the signal is drawn,
            // "Show" while it is hidden.
            if (DrawSource)
            {
                toolStripButtonShowHideSignal.Text = "Hide Signal";
                toolStripButtonShowHideSignal.Image = Properties.Resources.CMOS_MEA_Control_hide_signal;
            }
            else
            {
                toolStripButtonShowHideSignal.Text = "Show Signal";
                toolStripButtonShowHideSignal.Image = Properties.Resources.CMOS_MEA_Control_show_signal;
            }
        }

        public void SetDetectionThresholdMovable(bool movable)
        {
            // Sets both plots together so the two synchronized cursors are either both movable or
            // both fixed.
            histogramControl.SetCursorMovable(movable);
            sourceControl.SetCursorMovable(movable);
        }
    }
}
