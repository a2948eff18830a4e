/*
 * Draws an ROI layer over a white wash whose alpha pulses with a timer, then turns pixels of the
 * mask color transparent. Timer ticks move animationOpacity, and each GetBitmap call renders a new
 * bitmap from its current value, which LayeredBitmap.DrawToGraphics disposes after drawing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Timers;
using Bitmap = System.Drawing.Bitmap;

namespace Branelor.CMOS.SpikeSorter.BitmapLayerStack
{
    internal class MaskedAnimationLayer : RoiLayer
    {
        private readonly Timer timer;
        private Color maskColor = Color.Gold;
        private float animationOpacity = 1f;
        private float timerStep = .1f;

        public MaskedAnimationLayer(Branelor.DataStream.Frame referenceFrame, Timer timer) : base(referenceFrame)
        {
            this.timer = timer;
            timer.Elapsed += OnTimerTick;

            RoiColor = Color.Transparent;
            BackColor = maskColor;
            PerformAlphaBlending = false;
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            // The opacity bounces between 0 and 1 in steps of 0.1: starting from 1, a tick that
            // would pass 1 is clamped to 1 and turns the step to -0.1, and a value that drops
            // below 0 is clamped to 0 and turns it back to +0.1.
            animationOpacity += timerStep;
            if (animationOpacity > 1)
            {
                animationOpacity = 1;
                timerStep *= -1;
            }
            else if (animationOpacity < 0)
            {
                animationOpacity = 0;
                timerStep *= -1;
            }
        }

        public override Bitmap GetBitmap()
        {
            return DrawBitmap();
        }

        protected override Bitmap DrawBitmap()
        {
            var roiBitmap = base.DrawBitmap();
            var maskBitmap = new Bitmap(Width, Height);
            using (Graphics g = Graphics.FromImage(maskBitmap))
            {
                g.CompositingMode = CompositingMode.SourceOver;
                g.InterpolationMode = InterpolationMode.NearestNeighbor;
                g.SmoothingMode = SmoothingMode.HighQuality;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;

                // Alpha is animationOpacity times 255, truncated, so 0.5 gives 127.
                using (var tempBrush = new SolidBrush(Color.FromArgb((int)(animationOpacity * 255), 255, 255, 255)))
                    g.FillRectangle(tempBrush, 0, 0, Width, Height);
                g.DrawImage(roiBitmap, new Rectangle(0, 0, maskBitmap.Width, maskBitmap.Height),
                    0, 0, roiBitmap.Width, roiBitmap.Height, GraphicsUnit.Pixel);
            }

            // Pixels equal to the gold mask color, which the constructor also assigns as
            // BackColor, become fully transparent.
            maskBitmap.MakeTransparent(maskColor);
            roiBitmap.Dispose();
            return maskBitmap;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Unsubscribing stops the timer from calling OnTimerTick on this disposed layer; the
            // timer itself is not disposed here.
            timer.Elapsed -= OnTimerTick;
        }
    }
}
