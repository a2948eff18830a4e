/*
 * Shows one unit's spike cutouts overlaid in a picture box, with a time axis below it. Initialize
 * cancels any pending draw and runs PrepareDisplay on a worker thread, which loads the cutouts,
 * sorts them and builds the axis. DrawWaveforms cancels the previous draw and starts
 * DrawWaveformsInternal on a worker thread; while the control is not ready, it only sets
 * drawWaveformsNeeded. The handle-created handler or the end of preparation then replays that
 * draw. The initially signaled AutoResetEvent lets one preparation or draw run at a time, and each
 * path Sets it again on exit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.CMOS.Base;
using Branelor.MeaTrace;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    public class WaveformMeaTraceControl : UserControl, IWaveformPlotControl
    {
        /// <summary>
        /// Helper class to avoid in-place sorting to keep until the other peaks per unit/ dataset remain unsorted as well.
        /// </summary>
        private class DisplayCutout
        {
            public double OriginalAmplitude { get; set; }
            public long[] Cutout { get; set; }
            /// <summary>
            /// Position of the peak in the list returned by GetWithCutoutAsync, used after sorting
            /// to look up the peak's IncludePeak flag in the unit's peak list.
            /// </summary>
            public int OriginalIndex { get; set; }


            /// <summary>
            /// Multiplies each sample by 100000 and truncates it to long, so 0.0000123 becomes 1.
            /// </summary>
            public static DisplayCutout FromPeak(SourcePeak peak, int i)
            {
                return new DisplayCutout
                {
                    Cutout = peak.Cutout.Select(c => (long) (c * 100000)).ToArray(),
                    OriginalIndex = i,
                    OriginalAmplitude = peak.Amplitude
                };
            }
        }

        private OverlayTraceCreator overlayTraceCreator;

        /// <summary>
        /// Starts signaled, so the first WaitOne passes at once; later waits block until the
        /// running preparation or draw calls Set.
        /// </summary>
        private AutoResetEvent waitForDrawFinish = new AutoResetEvent(true);

        private NeuronUnit unit;

        /// <summary>
        /// Used until a unit with at least one peak supplies its own sample count.
        /// </summary>
        private int cutoutWidth = 100;

        private CancellationTokenSource cts;

        private long upsampledTick;

        /// <summary>
        /// Guards replacement of cts, which both Initialize and DrawWaveforms do, possibly from
        /// different threads.
        /// </summary>
        private object ctsLock = new object();
        private volatile bool drawWaveformsNeeded;
        private volatile bool initInProgress;
        private List<DisplayCutout> orderedCutouts;

        private IContainer components;
        private PictureBox pictureBoxTraces;
        private TableLayoutPanel tableLayoutPanel;
        private PictureBox pictureBoxAxis;

        public Control Control { get { return this; } }

        public WaveformMeaTraceControl()
        {
            // Placeholder Y range of -1,000,000 to +1,000,000; each draw replaces it with the
            // range of the added cutouts.
            this.overlayTraceCreator = new OverlayTraceCreator
            {
                UseAntiAliasing = true,
                AxisXMin = 0,
                ConversionFactor = 1,
                AxisYMin = -1_000_000,
                AxisYSpan = 2_000_000
            };

            this.cts = new CancellationTokenSource();
            this.orderedCutouts = new List<DisplayCutout>();
            this.InitializeComponent();

            // Trigger the first drawing when control is created.
            this.HandleCreated += OnControlHandleCreated;
        }

        private void OnControlHandleCreated(object sender, EventArgs e)
        {
            if (this.drawWaveformsNeeded)
            {
                this.drawWaveformsNeeded = false;
                this.DrawWaveforms();
            }
        }

        public void Initialize(NeuronUnit unit, long upsampledTick)
        {
            lock (this.ctsLock)
            {
                // Cancels any draw still running for the previous unit, so it does not swap in a
                // stale bitmap.
                this.cts.Cancel();
                this.cts.Dispose();
                this.cts = new CancellationTokenSource();
            }

            // While this is true, DrawWaveformsInternal defers its work by setting
            // drawWaveformsNeeded.
            this.initInProgress = true;

            // Initialization can also take a while, perform the work in a background thread.
            Task.Run(async () => { await PrepareDisplay(unit, upsampledTick); });
        }

        private async Task PrepareDisplay(NeuronUnit unit, long upsampledTick)
        {
            // Wait until process peaks, which may come later.
            this.waitForDrawFinish.WaitOne();

            // The catch and the normal path both Set the event again, so a failed preparation does
            // not block later draws.
            try
            {
                this.unit = unit;
                this.upsampledTick = upsampledTick;

                // With no peaks, cutoutWidth keeps its previous value, or 100 at first.
                if (unit.Peaks.Count > 0)
                {
                    this.cutoutWidth = unit.Peaks.NumSamples;
                }

                this.overlayTraceCreator.Tick = upsampledTick;
                // The span is samples times tick, so 80 samples at a tick of 50 gives 4000.
                this.overlayTraceCreator.AxisXSpan = this.cutoutWidth * this.upsampledTick;

                await this.PrepareWaveformsForDisplay(unit);
                this.CreateXAxis();

                // A blank bitmap removes the previous unit's traces until the next draw.
                this.SwapBackgroundBitmap(new Bitmap(this.pictureBoxTraces.Width, this.pictureBoxTraces.Height));
            }
            catch
            {
                this.initInProgress = false;
                this.waitForDrawFinish.Set();
                throw;
            }

            this.initInProgress = false;

            // Release the process peaks operation
            this.waitForDrawFinish.Set();

            // Redraw in case there were redraw calls while init was still in progress.
            if (this.drawWaveformsNeeded)
            {
                this.drawWaveformsNeeded = false;
                this.DrawWaveforms();
            }
        }

        private async Task PrepareWaveformsForDisplay(NeuronUnit unit)
        {
            // The index i of each cutout is kept as OriginalIndex before the list is reordered.
            var cutouts = await unit.Peaks.GetWithCutoutAsync();
            var sortableCutouts = new List<DisplayCutout>();

            for (var i = 0; i < cutouts.Count; i++)
            {
                sortableCutouts.Add(DisplayCutout.FromPeak(cutouts[i], i));
            }

            // Sorted by amplitude with the highest first, in a new list, so the peak lists
            // themselves are left in their order.
            this.orderedCutouts = sortableCutouts
                .OrderByDescending(x => x.OriginalAmplitude)
                .ToList();
        }

        /// <summary>
        /// Calculate the absolute axis from the given cutout width/upsampling and paint the axis to the designated picture box.
        /// Best called from a WaitHandle handler
        /// </summary>
        private void CreateXAxis()
        {
            // Runs on the UI thread, because draws and preparation call this from worker threads.
            if (this.InvokeRequired)
            {
                this.Invoke((DelegateAdjustAxes) this.CreateXAxis);
                return;
            }
            // A zero tick, width or axis height yields no axis.
            if (this.overlayTraceCreator.Tick == 0 || this.cutoutWidth == 0 || this.pictureBoxAxis.Height == 0)
            {
                return;
            }
            Rectangle drawArea = this.overlayTraceCreator.GetDrawArea(this.cutoutWidth);
            if (drawArea.Width == 0)
            {
                return;
            }
            // The axis is centered on zero: 80 samples at tick 50 gives -2000 to 2000. With 81
            // samples at tick 1, integer division gives -40 to 41.
            long startTime = -this.cutoutWidth * this.upsampledTick / 2;
            long endTime = (this.cutoutWidth * this.upsampledTick) + startTime;
            Bitmap bm = NavAxisCreator.CreateAxis(startTime, endTime, drawArea.Width, this.pictureBoxAxis.Height);
            this.pictureBoxAxis.BackgroundImage?.Dispose();
            this.pictureBoxAxis.BackgroundImage = bm;
            // Shifts the axis image right by the draw area's left offset so its ticks line up with
            // the traces.
            this.pictureBoxAxis.Margin = new Padding(this.pictureBoxTraces.Margin.Left + drawArea.Left, this.pictureBoxTraces.Margin.Top, this.pictureBoxTraces.Margin.Right, this.pictureBoxTraces.Margin.Bottom);
        }

        /// <summary>
        /// Initiates drawing the waveforms. In preparation, if a subthread which currently paints the waveforms is still going on,
        /// it is stopped via the cancellation token. For this reason, the actual painting happens in a background thread which is 
        /// responsive to the cancellation. The actual operation is sent to <see cref="DrawWaveformsInternal"/>.
        /// </summary>
        public void DrawWaveforms()
        {
            CancellationToken token;
            lock (this.ctsLock)
            {
                this.cts.Cancel();
                this.cts.Dispose();
                this.cts = new CancellationTokenSource();
                // The token is taken inside the lock so it belongs to the source just created.
                token = this.cts.Token;
            }

            try
            {
                // The task is not awaited; a newer call cancels this token.
                Task.Run(() => DrawWaveformsInternal(token), token);
            }
            catch (TaskCanceledException)
            {

            }
        }

        /// <summary>
        /// Does the actual painting. Should only be called from background thread through <see cref="DrawWaveforms"/> because canceling
        /// a previous operation requires the cancel token used here for cancellation in the first place.
        /// </summary>
        /// <param name="token">Cancellation token so the worker thread relinquishes control.</param>
        private void DrawWaveformsInternal(CancellationToken token)
        {
            // Not ready yet, so the request is only recorded; OnControlHandleCreated or the end of
            // PrepareDisplay calls DrawWaveforms again.
            if (this.overlayTraceCreator == null 
                || !this.IsHandleCreated 
                || this.orderedCutouts == null
                || this.orderedCutouts.Count == 0 
                || this.initInProgress)
            {
                this.drawWaveformsNeeded = true;
                return;
            }

            // Blocks until preparation or the previous draw has released the event.
            this.waitForDrawFinish.WaitOne();

            Bitmap bm;
            try
            {
                // Blocks this worker until the UI thread has cleared the creator.
                this.Invoke((DelegateAdjustAxes)delegate
                {
                    this.overlayTraceCreator.Clear();
                });

                if (token.IsCancellationRequested)
                {
                    this.waitForDrawFinish.Set();
                    return;
                }

                // IncludePeak is read fresh on each draw, so UpdateWaveforms can show changed
                // inclusion without reloading cutouts.
                var originalPeaks = this.unit.Peaks.GetWithoutCutout();

                // Peaks whose IncludePeak is false are drawn in gray; included peaks are added
                // afterwards in black.
                var filteredOutCutouts = this.orderedCutouts
                    .Where(x => 
                        !originalPeaks[x.OriginalIndex].IncludePeak 
                        && x.Cutout != null)
                    .Select(x => x.Cutout)
                    .ToList();
                var includedCutouts = this.orderedCutouts
                    .Where(x => 
                        originalPeaks[x.OriginalIndex].IncludePeak 
                        && x.Cutout != null)
                    .Select(x => x.Cutout)
                    .ToList();

                this.overlayTraceCreator.AddCutoutList(filteredOutCutouts, 0, Color.Gray);
                this.overlayTraceCreator.AddCutoutList(includedCutouts, 0, Color.Black);

                // Fits the Y axis to the converted range of the cutouts just added.
                this.overlayTraceCreator.AxisYMin = this.overlayTraceCreator.ConvertedYMin;
                this.overlayTraceCreator.AxisYSpan = this.overlayTraceCreator.ConvertedYMax -
                                                     this.overlayTraceCreator.ConvertedYMin;
                this.CreateXAxis();
                bm = new Bitmap(this.pictureBoxTraces.Width, this.pictureBoxTraces.Height);

                this.overlayTraceCreator.PaintToGraphics(Graphics.FromImage(bm), token);
            }
            catch
            {
                // Releases the event before rethrowing, so later draws are not blocked.
                this.waitForDrawFinish.Set();
                throw;
            }
            this.waitForDrawFinish.Set();

            // A canceled draw's bitmap is never shown, because a newer draw has superseded it.
            if (!token.IsCancellationRequested)
            {
                this.SwapBackgroundBitmap(bm);
            }
        }

        private void SwapBackgroundBitmap(Bitmap bm)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSwapBackgroundBitmap(this.SwapBackgroundBitmap), bm);
                return;
            }
            // Disposes the old image before replacing it.
            this.pictureBoxTraces.BackgroundImage?.Dispose();
            this.pictureBoxTraces.BackgroundImage = bm;
        }

        /// <summary>
        /// Triggers the re-drawing of the waveforms. At this point, there is no need to recheck/recreate
        /// already loaded unit waveforms just because e.g. the unit plot itself changed (e.g. electrode map selection).
        /// </summary>
        public void UpdateWaveforms()
        {
            this.DrawWaveforms();
        }

        private void OnPictureBoxTracesSizeChanged(object sender, EventArgs e)
        {
            if (this.overlayTraceCreator == null)
            {
                return;
            }
            // A new size needs the axis rebuilt and the traces drawn again.
            this.overlayTraceCreator.SetSize(this.pictureBoxTraces.Width, this.pictureBoxTraces.Height);
            if (this.unit != null && this.unit.Peaks.Count > 0)
            {
                this.CreateXAxis();
            }
            this.DrawWaveforms();
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    this.components?.Dispose();
                    this.cts?.Dispose();
                    this.waitForDrawFinish?.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private void InitializeComponent()
        {
            this.pictureBoxTraces = new PictureBox();
            this.tableLayoutPanel = new TableLayoutPanel();
            this.pictureBoxAxis = new PictureBox();
            ((ISupportInitialize)this.pictureBoxTraces).BeginInit();
            this.tableLayoutPanel.SuspendLayout();
            ((ISupportInitialize)this.pictureBoxAxis).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBoxTraces
            // 
            this.pictureBoxTraces.BackgroundImageLayout = ImageLayout.Stretch;
            this.pictureBoxTraces.Dock = DockStyle.Fill;
            this.pictureBoxTraces.Location = new Point(3, 3);
            this.pictureBoxTraces.Name = "pictureBoxTraces";
            this.pictureBoxTraces.Size = new Size(144, 124);
            this.pictureBoxTraces.TabIndex = 0;
            this.pictureBoxTraces.TabStop = false;
            this.pictureBoxTraces.SizeChanged += new EventHandler(this.OnPictureBoxTracesSizeChanged);
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 1;
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel.Controls.Add(this.pictureBoxTraces, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.pictureBoxAxis, 0, 1);
            this.tableLayoutPanel.Dock = DockStyle.Fill;
            this.tableLayoutPanel.Location = new Point(0, 0);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 2;
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel.Size = new Size(150, 150);
            this.tableLayoutPanel.TabIndex = 1;
            // 
            // pictureBoxAxis
            // 
            this.pictureBoxAxis.BackgroundImageLayout = ImageLayout.None;
            this.pictureBoxAxis.Dock = DockStyle.Fill;
            this.pictureBoxAxis.Location = new Point(3, 133);
            this.pictureBoxAxis.Name = "pictureBoxAxis";
            this.pictureBoxAxis.Size = new Size(144, 14);
            this.pictureBoxAxis.TabIndex = 1;
            this.pictureBoxAxis.TabStop = false;
            // 
            // WaveformMeaTraceControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel);
            this.Name = "WaveformMeaTraceControl";
            ((ISupportInitialize)this.pictureBoxTraces).EndInit();
            this.tableLayoutPanel.ResumeLayout(false);
            ((ISupportInitialize)this.pictureBoxAxis).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Used to cast methods and anonymous delegates for Control.Invoke.
        /// </summary>
        private delegate void DelegateAdjustAxes();

        private delegate void DelegateSwapBackgroundBitmap(Bitmap bm);
    }
}
