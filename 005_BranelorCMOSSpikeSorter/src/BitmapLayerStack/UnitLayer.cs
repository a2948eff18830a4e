using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;

namespace Branelor.CMOS.SpikeSorter.BitmapLayerStack
{
    /// <summary>
    /// A transparent layer marking the location of found units on the chip with a dot each.
    /// </summary>
    internal class UnitLayer : IBitmapLayerVariableSize
    {
        private readonly AutoResetEvent accessLock = new AutoResetEvent(true);
        private readonly SettingsCMOSMea meaSettings;
        private readonly List<NeuronUnit> units = new List<NeuronUnit>();
        private Bitmap bitmap;
        private bool dirty = true;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="meaSettings">The chip; its sensor frame is the area the layer covers.</param>
        public UnitLayer(SettingsCMOSMea meaSettings)
        {
            this.meaSettings = meaSettings;
            Width = meaSettings.SensorFrame.Width;
            Height = meaSettings.SensorFrame.Height;
            Visible = true;
            Opacity = 1f;
            BackColor = Color.Transparent;
            UnitColor = Color.Black;
        }

        /// <inheritdoc/>
        public bool IsDisposed { get; private set; }

        /// <inheritdoc/>
        public int Width { get; set; }

        /// <inheritdoc/>
        public int Height { get; set; }

        /// <inheritdoc/>
        public float Opacity { get; set; }

        /// <inheritdoc/>
        public bool Visible { get; set; }

        /// <inheritdoc/>
        public Color BackColor { get; set; }

        /// <summary>
        /// Colour of the unit dots; call <see cref="Update"/> after a change.
        /// </summary>
        public Color UnitColor { get; set; }

        /// <summary>
        /// Adds units to mark (call under <see cref="Lock"/>, then <see cref="Update"/>).
        /// </summary>
        public void AddUnits(List<NeuronUnit> newUnits)
        {
            units.AddRange(newUnits);
        }

        /// <summary>
        /// Removes all units (call under <see cref="Lock"/>, then <see cref="Update"/>).
        /// </summary>
        public void ClearUnits()
        {
            units.Clear();
        }

        /// <summary>
        /// The layer's bitmap, redrawn first if the units or the size changed.
        /// </summary>
        public Bitmap GetBitmap()
        {
            if (dirty || bitmap == null || bitmap.Width != Math.Max(1, Width) || bitmap.Height != Math.Max(1, Height))
            {
                var old = bitmap;
                bitmap = DrawBitmap();
                dirty = false;
                old?.Dispose();
            }
            return bitmap;
        }

        /// <inheritdoc/>
        public void Update()
        {
            dirty = true;
        }

        /// <inheritdoc/>
        public void Lock()
        {
            accessLock.WaitOne();
        }

        /// <inheritdoc/>
        public void Unlock()
        {
            accessLock.Set();
        }

        private Bitmap DrawBitmap()
        {
            var bm = new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
            var frame = meaSettings.SensorFrame;
            float sensorWidth = (float)bm.Width / frame.Width;
            float sensorHeight = (float)bm.Height / frame.Height;
            // A dot covers about one and a half sensors, but stays visible on small maps.
            float diameter = Math.Max(4f, 1.5f * Math.Min(sensorWidth, sensorHeight));
            using (var g = Graphics.FromImage(bm))
            using (var brush = new SolidBrush(UnitColor))
            {
                g.Clear(BackColor);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                foreach (var unit in units)
                {
                    // Row and Column are the 1-based grid position of the unit's main sensor.
                    float cx = (unit.Column - frame.Left + 0.5f) * sensorWidth;
                    float cy = (unit.Row - frame.Top + 0.5f) * sensorHeight;
                    g.FillEllipse(brush, cx - diameter / 2, cy - diameter / 2, diameter, diameter);
                }
            }
            return bm;
        }

        /// <summary>
        /// Disposes the bitmap; do not use the layer afterwards.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            bitmap?.Dispose();
            bitmap = null;
            accessLock.Dispose();
        }
    }
}
