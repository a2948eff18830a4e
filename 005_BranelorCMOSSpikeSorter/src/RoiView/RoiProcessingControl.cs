/*
 * Draws a square map of the sensor array's regions of interest from a stack of layers and keeps it
 * current while regions are processed and units are sorted. SetRois must be called first: it
 * builds the LayeredBitmap and its layers, and the overlay and Show methods return early while it
 * is null. Callers change the shared RoiInfo lists under a layer's Lock, call Update and set
 * updateBitmap. A long-running task polls that flag, renders under renderLock into a fresh bitmap
 * and hands it to the UI thread. A 100 ms timer also sets the flag so the animation layer is drawn
 * again, and Finish ends the polling loop.
 */
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.SpikeSorter.BitmapLayerStack;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace Branelor.CMOS.SpikeSorter.RoiView
{
	public partial class RoiProcessingControl : UserControl
	{
		/// <summary>
		/// Null until SetRois; its SensorFrame gives layer geometry and maps mouse clicks to sensor
		/// positions.
		/// </summary>
		private SettingsCMOSMea meaSettings;
		private List<SpatialRoi> rois;
		/// <summary>
		/// Overlay state is kept even before SetRois, so that SetRois can apply it to the overlay
		/// layer it creates.
		/// </summary>
		private bool enableSpikeOverlay = false;
		private float overlayOpacity = 0.7f;
		private Bitmap overlayBitmap;

		private System.Timers.Timer animationTimer;

		private LayeredBitmap layeredBitmap;
		private List<RoiInfo> roiInfos;

		/// <summary>
		/// These lists are passed to the layers in SetRois and afterwards only changed in place, so
		/// the layers and this class work on the same list objects until the next SetRois.
		/// </summary>
		private List<RoiInfo> activeRois;
		/// <summary>
		/// Holds active regions as well as finished ones, because ShowRoiProcessingStarted adds
		/// each region to both lists.
		/// </summary>
		private List<RoiInfo> finishedRois;
		private List<RoiInfo> selectedRois;

		private RoiLayer activeOrFinished;
		private MaskedAnimationLayer activeAnimation;

		private RoiLayerWithEdges finishedEdges;
		private RoiLayerWithEdges selectedRoiLayer;
		private BitmapLayer overlayBitmapLayer;
		private BitmapLayer unfinishedMark;
		private UnitLayer unitLayer;

		private Task updateThread;
		private readonly object renderLock = new object();
		/// <summary>
		/// Volatile because the UI thread and the timer thread write these flags while the update
		/// loop reads them.
		/// </summary>
		private volatile bool halt;
		private volatile bool updateBitmap;

		public event EventHandler<RoiSelectEventArgs> EvtRoiSelected;

		public RoiProcessingControl()
		{
			InitializeComponent();

			// The timer runs from construction on; OnAnimationTick does nothing until SetRois has
			// created activeRois.
			this.animationTimer = new System.Timers.Timer();
			this.animationTimer.AutoReset = true;
			this.animationTimer.Enabled = true;
			this.animationTimer.Interval = 100;
			this.animationTimer.Start();
			this.animationTimer.Elapsed += OnAnimationTick;

			// LongRunning gives the sleeping poll loop its own thread instead of tying up a
			// thread-pool thread.
			this.updateThread = new Task(RunUpdateLoop, TaskCreationOptions.LongRunning);
			this.updateThread.Start();
		}

		/// <summary>
		/// Ends only when Finish sets halt; the inner catches keep one failed frame from stopping
		/// the loop, and the finally reports whether the loop ended by request.
		/// </summary>
		private void RunUpdateLoop()
		{
			try
			{
				while (!this.halt)
				{
					if (this.updateBitmap)
					{
						try
						{
							UpdateBitmap();
						}
						catch (ObjectDisposedException)
						{
							// Happens if form is closed while the update is running.
							// That's ok. The update is stopped and the PictureBox no longer exists.
						}
						catch (Exception ex)
						{
							// Only this frame is lost (e.g. a picture box of no size while the
							// control is shrunk); the next request draws again.
							Console.WriteLine(ex.Message);
						}
					}
					// At most one frame per 40 ms, about 25 per second; several requests made
					// during one pause are drawn as a single frame.
					System.Threading.Thread.Sleep(40);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}
			finally
			{
				Console.WriteLine(this.halt ? "Task ended" : "Task died");
			}
		}

		private void UpdateBitmap()
		{
			if (this.pictureBoxRois == null || this.layeredBitmap == null ||
				this.layeredBitmap.IsDisposed)
			{
				return;
			}

			// Cleared before drawing, so a request raised while this frame is drawn is kept for the
			// next pass.
			this.updateBitmap = false;

			// A new bitmap per frame, so the image the picture box shows is never drawn into.
			var swapBitmap = new Bitmap(this.pictureBoxRois.Width, this.pictureBoxRois.Height);
			// Holding renderLock here keeps SetRois from disposing and replacing layers in the
			// middle of a draw.
			lock (this.renderLock)
			using (var g = Graphics.FromImage(swapBitmap))
			{
				this.layeredBitmap.DrawToGraphics(g);
			}

			SwapBitmap(swapBitmap);
		}

		private delegate void DelegateSwapBitmap(Bitmap bm);

		/// <summary>
		/// Invoke blocks the update loop until the UI thread has run this, and the control owns
		/// every bitmap it is given: each one is disposed when the next frame replaces it.
		/// </summary>
		private void SwapBitmap(Bitmap bm)
		{
			if (InvokeRequired)
			{
				Invoke(new DelegateSwapBitmap(SwapBitmap), bm);
				return;
			}
			if (this.pictureBoxRois.BackgroundImage != null)
			{
				this.pictureBoxRois.BackgroundImage.Dispose();
			}
			this.pictureBoxRois.BackgroundImage = bm;
		}

		/// <summary>
		/// Builds the unprocessed-region mark: a semi-transparent white fill crossed by white
		/// 45-degree stripes 20 px apart.
		/// </summary>
		private Bitmap DrawUnfinishedMarks()
		{
			// A picture box of no size (the control shrunk below its margin) gets a 1 x 1 mark,
			// which the next resize redraws.
			var bmOverlay = new Bitmap(Math.Max(1, this.pictureBoxRois.Width), Math.Max(1, this.pictureBoxRois.Height));
			using (var g = Graphics.FromImage(bmOverlay))
			{
				using (SolidBrush b = new SolidBrush(Color.FromArgb(150, 255, 255, 255)))
				{
					g.FillRectangle(b, 0, 0, bmOverlay.Width, bmOverlay.Height);
				}

				// Draw some diagonal lines across the image
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				using (var p = new Pen(Color.White, 3))
				{
					// Starting at minus the height lets the stripes reach the lower left corner;
					// for a 130 x 130 box, i runs -130, -110, up to 120, giving 13 lines.
					for (int i = -bmOverlay.Height; i < bmOverlay.Width; i += 20)
					{
						g.DrawLine(p, i, bmOverlay.Height, i + bmOverlay.Height, 0);
					}
				}
			}

			return bmOverlay;
		}

		/// <summary>
		/// The loop sees halt after its current pause and exits; it is not restarted afterwards.
		/// </summary>
		public void Finish()
		{
			this.halt = true;
		}

		/// <summary>
		/// Before SetRois the bitmap is only stored; the layer is built later with it. Visibility
		/// is left to EnableOverlay.
		/// </summary>
		public void SetOverlayBitmap(Bitmap bm)
		{
			this.overlayBitmap = bm;
			if (this.layeredBitmap == null)
			{
				return;
			}

			this.overlayBitmapLayer.SetBitmap(this.overlayBitmap);
			this.overlayBitmapLayer.Update();
			this.updateBitmap = true;
		}

		public void SetOverlayOpacity(float opacity)
		{
			this.overlayOpacity = opacity;
			if (this.layeredBitmap == null)
			{
				return;
			}

			this.overlayBitmapLayer.Opacity = opacity;
			this.overlayBitmapLayer.Update();
			// A hidden overlay's opacity does not change the picture, so a redraw is requested
			// only while the overlay is enabled.
			if (this.enableSpikeOverlay)
			{
				this.updateBitmap = true;
			}
		}

		public void EnableOverlay(bool enable)
		{
			this.enableSpikeOverlay = enable;
			if (this.layeredBitmap == null)
			{
				return;
			}

			this.overlayBitmapLayer.Visible = enable;
			this.overlayBitmapLayer.Update();
			this.updateBitmap = true;
		}

		/// <summary>
		/// Disposes the bitmap last passed to SetOverlayBitmap, so the caller must not use it
		/// afterwards.
		/// </summary>
		public void ClearOverlay()
		{
			// The overlay layer may still hold this bitmap, so it is freed under the layer's lock.
			this.overlayBitmapLayer?.Lock();
			this.overlayBitmap?.Dispose();
			this.overlayBitmapLayer?.Unlock();
			this.overlayBitmap = null;

			if (this.overlayBitmapLayer != null)
			{
				this.overlayBitmapLayer.Visible = false;
				this.updateBitmap = true;
			}

			this.enableSpikeOverlay = false;
		}

		/// <summary>
		/// Rebuilds all layers from an empty list; before the first SetRois there are no settings
		/// and nothing happens.
		/// </summary>
		internal void ClearRois()
		{
			if (this.meaSettings != null)
			{
				SetRois(new List<SpatialRoi>(), this.meaSettings);
			}
		}

		/// <summary>
		/// Throws away every layer and the active, finished and selected state, then builds a fresh
		/// layer stack for the new regions; returns the RoiInfo list whose indexes the Show methods
		/// and SelectRoi use.
		/// </summary>
		internal List<RoiInfo> SetRois(List<SpatialRoi> rois, SettingsCMOSMea meaSettings)
		{
			this.rois = rois;
			this.meaSettings = meaSettings;

			// The update loop draws under this lock, because the layers below are disposed and
			// replaced one by one and would be seen half-built.
			System.Threading.Monitor.Enter(this.renderLock);

			this.roiInfos = RoiLayer.MakeRoiInfos(rois);
			this.activeRois = new List<RoiInfo>();
			this.finishedRois = new List<RoiInfo>();
			this.selectedRois = new List<RoiInfo>();

			if (this.layeredBitmap != null)
			{
				this.layeredBitmap.Dispose();
			}
			// Sized to the current picture box; UpdateRoiMapSize below resizes it to the map
			// square.
			this.layeredBitmap = new LayeredBitmap(this.pictureBoxRois.Width, this.pictureBoxRois.Height);

			// All neuronal signal electrodes.
			var allRoisLayer = new RoiLayer(meaSettings.SensorFrame);
			allRoisLayer.SetRois(this.roiInfos);
			this.layeredBitmap.Add(allRoisLayer);

			// Regions of interest that have not been processed at all.
			this.unfinishedMark = new BitmapLayer(DrawUnfinishedMarks());
			this.unfinishedMark.Opacity = 0.7f;
			this.layeredBitmap.Add(this.unfinishedMark);

			// Regions of interest that are finished or active.
			this.activeOrFinished = new RoiLayer(meaSettings.SensorFrame);
			this.activeOrFinished.BackColor = Color.Transparent;
			this.activeOrFinished.SetRois(this.finishedRois);
			this.layeredBitmap.Add(this.activeOrFinished);

			// Active regions of interst.
			this.activeAnimation = new MaskedAnimationLayer(meaSettings.SensorFrame, this.animationTimer);
			this.activeAnimation.SetRois(this.activeRois);
			this.layeredBitmap.Add(this.activeAnimation);

			// Regions of interest that have finished processing.
			this.finishedEdges = new RoiLayerWithEdges(meaSettings.SensorFrame);
			// DrawRois off leaves only the edges of the finished regions.
			this.finishedEdges.DrawRois = false;
			this.finishedEdges.Width = this.pictureBoxRois.Width;
			this.finishedEdges.Height = this.pictureBoxRois.Height;
			this.finishedEdges.BackColor = Color.Transparent;
			this.finishedEdges.SetRois(this.finishedRois);
			this.layeredBitmap.Add(this.finishedEdges);

			// Selected region of interest. (Thick, aqua borders.)
			this.selectedRoiLayer = new RoiLayerWithEdges(meaSettings.SensorFrame);
			this.selectedRoiLayer.Width = this.pictureBoxRois.Width;
			this.selectedRoiLayer.Height = this.pictureBoxRois.Height;
			this.selectedRoiLayer.EdgeColor = Color.Aqua;
			this.selectedRoiLayer.EdgeWidth = 4;
			this.selectedRoiLayer.BackColor = Color.Transparent;
			this.selectedRoiLayer.RoiColor = Color.FromArgb(255, 0, 111, 180);
			this.selectedRoiLayer.SetRois(this.selectedRois);
			this.layeredBitmap.Add(this.selectedRoiLayer);

			// Found units.
			this.unitLayer = new UnitLayer(this.meaSettings);
			this.unitLayer.Width = this.pictureBoxRois.Width;
			this.unitLayer.Height = this.pictureBoxRois.Height;
			this.unitLayer.UnitColor = Color.Gray;
			this.layeredBitmap.Add(this.unitLayer);

			// Alternating between spikes and nothing per ROI.
			this.overlayBitmapLayer = new BitmapLayer(new Bitmap(1, 1));
			this.overlayBitmapLayer.Opacity = this.overlayOpacity;
			this.overlayBitmapLayer.Visible = false;
			this.layeredBitmap.Add(this.overlayBitmapLayer);

			// Re-applies an overlay that was enabled before these layers existed.
			if (this.enableSpikeOverlay && this.overlayBitmap != null)
			{
				this.overlayBitmapLayer.SetBitmap(this.overlayBitmap);
				this.overlayBitmapLayer.Visible = true;
			}

			UpdateRoiMapSize();
			this.updateBitmap = true;

			System.Threading.Monitor.Exit(this.renderLock);

			return this.roiInfos;
		}

		/// <summary>
		/// Maps a left click to a sensor and selects the first region containing it; a right click
		/// or a miss clears the selection.
		/// </summary>
		private void OnPictureBoxRoisMouseClick(object sender, MouseEventArgs e)
		{
			if (this.meaSettings == null || this.rois == null)
			{
				return;
			}

			// If it's a right-click, deselect everything.
			if (e.Button == MouseButtons.Right)
			{
				SelectRoi(-1, false);
				return;
			}

			// Calculate the position within the full array.
			double scaleX = (double)this.pictureBoxRois.Width / (double)this.meaSettings.SensorFrame.Width;
			double scaleY = (double)this.pictureBoxRois.Height / (double)this.meaSettings.SensorFrame.Height;

			// Example: a 650 px box over a frame 65 sensors wide gives scale 10, so a click at x =
			// 123 becomes 12.3 and, truncated, sensor column 12.
			double posX = (double)e.Location.X / scaleX;
			double posY = (double)e.Location.Y / scaleY;

			var p = new Point2((int)posX, (int)posY);

			bool roiSelected = false;
			int roiIndex = -1;
			for (int i = 0; i < this.rois.Count; i++)
			{
				if (this.rois[i].GetSensors().Contains(p))
				{
					roiIndex = i;
					roiSelected = true;
					break;
				}
			}

			SelectRoi(roiIndex, roiSelected);
		}

		/// <summary>
		/// Replaces the selection with at most one region; when found is true, roiIndex must be a
		/// valid index into the list SetRois returned. Listeners of EvtRoiSelected run while the
		/// layer is locked.
		/// </summary>
		public void SelectRoi(int roiIndex, bool found = true)
		{
			this.selectedRoiLayer.Lock();
			this.selectedRois.Clear();
			if (found)
			{
				this.selectedRois.Add(this.roiInfos[roiIndex]);
			}
			EvtRoiSelected?.Invoke(this, new RoiSelectEventArgs(found, roiIndex));
			this.selectedRoiLayer.Unlock();
			this.selectedRoiLayer.Update();
			this.updateBitmap = true;
		}

		/// <summary>
		/// Example: a 700 x 500 control gives min(680, 480) = 480, rounded down to 7 x 65 = 455,
		/// and the square is centered at left (700 - 455) / 2 = 122 and top (500 - 455) / 2 = 22.
		/// </summary>
		private void UpdateRoiMapSize()
		{
			if (this.pictureBoxRois == null)
			{
				return;
			}

			// Must fit into both width and height and be a multiple of the amount of pixels per axis (65).

			int maxWidthOrHeight = Math.Min(this.Width - 20, this.Height - 20);
			int maxMultipleOf65 = Math.Min((maxWidthOrHeight / 65) * 65, maxWidthOrHeight);

			this.pictureBoxRois.Width = maxMultipleOf65;
			this.pictureBoxRois.Height = maxMultipleOf65;
			this.pictureBoxRois.Left = (this.Width - this.pictureBoxRois.Width) / 2;
			this.pictureBoxRois.Top = (this.Height - this.pictureBoxRois.Height) / 2;

			if (this.layeredBitmap != null)
			{
				this.layeredBitmap.Width = maxMultipleOf65;
				this.layeredBitmap.Height = maxMultipleOf65;
			}

			UpdateLayerSize(this.finishedEdges, maxMultipleOf65, maxMultipleOf65);
			UpdateLayerSize(this.selectedRoiLayer, maxMultipleOf65, maxMultipleOf65);
			UpdateLayerSize(this.unitLayer, maxMultipleOf65, maxMultipleOf65);

			this.updateBitmap = true;
		}

		/// <summary>
		/// Takes only layers whose size can change; the fields are null before SetRois, hence the
		/// check.
		/// </summary>
		private void UpdateLayerSize(IBitmapLayerVariableSize layer, int width, int height)
		{
			if (layer != null)
			{
				layer.Width = width;
				layer.Height = height;
				layer.Update();
			}
		}

		/// <summary>
		/// Adds the region to both the active and the finished list, so it gets the animation and
		/// the active-or-finished look together; the timer is switched back on if the last finished
		/// region turned it off.
		/// </summary>
		public void ShowRoiProcessingStarted(int index)
		{
			if (this.layeredBitmap == null)
			{
				return;
			}

			this.activeAnimation.Lock();
			this.activeOrFinished.Lock();
			this.finishedEdges.Lock();

			this.activeRois.Add(this.roiInfos[index]);
			this.finishedRois.Add(this.roiInfos[index]);

			this.activeAnimation.Unlock();
			this.activeOrFinished.Unlock();
			this.finishedEdges.Unlock();

			if (!this.animationTimer.Enabled)
			{
				this.animationTimer.Enabled = true;
			}

			this.activeAnimation.Update();
			this.activeOrFinished.Update();
			this.finishedEdges.Update();

			this.updateBitmap = true;
		}

		/// <summary>
		/// Removes the region only from the active list; it stays in finishedRois and so keeps the
		/// finished look. The timer stops once no region is active.
		/// </summary>
		public void ShowRoiProcessingFinished(int index, List<NeuronUnit> detectedUnits)
		{
			if (this.layeredBitmap == null)
			{
				return;
			}

			this.activeAnimation.Lock();
			this.unitLayer.Lock();

			this.activeRois.Remove(this.roiInfos[index]);

			if (detectedUnits != null)
			{
				this.unitLayer.AddUnits(detectedUnits);
			}

			this.activeAnimation.Unlock();
			this.unitLayer.Unlock();

			if (this.activeRois.Count == 0 && this.animationTimer.Enabled)
			{
				this.animationTimer.Enabled = false;
			}

			this.activeAnimation.Update();
			this.unitLayer.Update();

			this.updateBitmap = true;
		}

		/// <summary>
		/// Takes the region out of both lists, so it returns to the unprocessed look; Remove drops
		/// only the first copy if Started ran twice.
		/// </summary>
		public void ShowRoiProcessingCancelled(int index)
		{
			if (this.layeredBitmap == null)
			{
				return;
			}

			this.activeAnimation.Lock();
			this.activeOrFinished.Lock();
			this.finishedEdges.Lock();

			if (this.activeRois.Contains(this.roiInfos[index]))
			{
				this.activeRois.Remove(this.roiInfos[index]);
			}
			if (this.finishedRois.Contains(this.roiInfos[index]))
			{
				this.finishedRois.Remove(this.roiInfos[index]);
			}

			this.activeAnimation.Unlock();
			this.activeOrFinished.Unlock();
			this.finishedEdges.Unlock();

			this.activeAnimation.Update();
			this.activeOrFinished.Update();
			this.finishedEdges.Update();

			this.updateBitmap = true;
		}

		/// <summary>
		/// Gray units mark results of region processing; sorting clears them.
		/// </summary>
		public void ShowSortingStarted()
		{
			if (this.unitLayer == null)
			{
				return;
			}

			this.unitLayer.Lock();
			this.unitLayer.UnitColor = Color.Gray;
			this.unitLayer.ClearUnits();
			this.unitLayer.Unlock();
			this.unitLayer.Update();
			this.updateBitmap = true;
		}

		/// <summary>
		/// Replaces the units with the sorted ones, drawn in black.
		/// </summary>
		public void ShowSortingFinished(List<NeuronUnit> units)
		{
			if (this.unitLayer == null)
			{
				return;
			}

			this.unitLayer.Lock();
			this.unitLayer.UnitColor = Color.Black;
			this.unitLayer.ClearUnits();
			this.unitLayer.AddUnits(units);
			this.unitLayer.Unlock();

			this.unitLayer.Update();
			this.updateBitmap = true;
		}


		/// <summary>
		/// Runs on a timer thread; it only requests a redraw so the animation layer is drawn again.
		/// </summary>
		private void OnAnimationTick(object sender, EventArgs e)
		{
			if (this.activeRois == null)
			{
				return;
			}

			this.updateBitmap = true;
		}

		private void OnRoiProcessingControlSizeChanged(object sender, EventArgs e)
		{
			UpdateRoiMapSize();
			// The stripe mark depends on the box size, so it is redrawn after each resize.
			this.unfinishedMark?.SetBitmap(DrawUnfinishedMarks());
		}

		/// <summary>
		/// On deselect RoiSelected is false and RoiIndex is -1.
		/// </summary>
		public class RoiSelectEventArgs : EventArgs
		{
			public bool RoiSelected { get; set; }
			public int RoiIndex { get; set; }

			public RoiSelectEventArgs(bool roiSelected, int roiIndex)
			{
				this.RoiSelected = roiSelected;
				this.RoiIndex = roiIndex;
			}
		}
	}
}
