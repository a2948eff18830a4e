using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Branelor.CMOS.SpikeSorter.Properties;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    /// <summary>
    /// A scalable marker on the electrode level arrangement etc. which has an associated label and state.
    /// The unit marker state is visualized by changing to another graphic incl. the label an color
    /// </summary>
    internal class UnitMarker : IDisposable
    {
        /// <summary>
        /// Drawing states of the unit marker.
        /// </summary>
        public enum enMarkerState
        {
            Disabled,
            Available,
            HighlightedAvailable,
            HighlightedDisabled,
            UnfilteredAvailable,
            UnfilteredDisabled
        }

        // fraction of the height for the circular portion above the pointed triangle 
        private const double fractionCircularPortion = 3.0d / 13;

        private SvgGraphic svgMarker;
        private Dictionary<enMarkerState, Color> stateColors;
        private int width;
        private int height;
        private string label;

        /// <summary>
        /// Gets the marker state.
        /// </summary>
        public enMarkerState State { get; private set; }

        /// <summary>
        /// The bitmap of the current marker state. Ready for drawing.
        /// All unit markers use the same scaled bitmap, update this bitmap only when the unit markers' size changes.   
        /// </summary>
        public Bitmap Bitmap { get; private set; }

        /// <summary>
        /// Gets or sets the width of the marker bitmap.
        /// </summary>
        public int Width
        {
            get { return width; }
            set
            {
                width = value;
                CreateBitmap();
            }
        }

        /// <summary>
        /// Gets or sets the height of the marker bitmap.
        /// </summary>
        public int Height
        {
            get { return height; }
            set
            {
                height = value;
                CreateBitmap();
            }
        }

        /// <summary>
        /// Gets or sets the location in x,y coordinates.
        /// </summary>
        public Point Location { get; set; }

        /// <summary>
        /// Gets or sets the visibility. When invisible the marker is not drawn at all.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Gets or sets the ID of the unit definition of the associated unit class of this marker.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Gets a value if the marker state is a disabled state.
        /// </summary>
        public bool IsDisabled
        {
            get { return (State == enMarkerState.Disabled || State == enMarkerState.HighlightedDisabled || State == enMarkerState.UnfilteredDisabled); }
        }

        /// <summary>
        /// Gets a value if the marker is a filtered out one, filtered out via unit filter GUI
        /// </summary>
        public bool IsFilteredOut
        {
            get { return (State == enMarkerState.UnfilteredAvailable || State == enMarkerState.UnfilteredDisabled); }
        }

        /// <summary>
        /// Gets a value if the marker is highlighted based on the current marker state.
        /// </summary>
        public bool IsHighlighted
        {
            get { return (State == enMarkerState.HighlightedAvailable || State == enMarkerState.HighlightedDisabled); }
        }

        /// <summary>
        /// Zero-based row index
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// Zero-based column index
        /// </summary>
        public int Column { get; set; }

        /// <summary>
        /// Constructor. Loads the standard marker, associates it with id and label, sets initial size, creates bitmap
        /// </summary>
        /// <param name="id">ID of the unit definition for this marker </param>
        /// <param name="label">Label (number) of the unit definition ID for this marker</param>
        /// <param name="width">Initial width of the marker</param>
        /// <param name="height">Initial height of the marker</param>
        public UnitMarker(int id, string label, int width, int height)
        {
            this.ID = id;
            this.label = label;

            // Load marker from svg and create the actual bitmap on top of the standard marker
            svgMarker = new SvgGraphic(new MemoryStream(Resources.unit_marker));
            // Each state needs a distinct colour here, because SetState recolours the SVG by
            // swapping the old state's colour for the new one. The two highlighted states share
            // Red, so switching between them leaves the graphic unchanged.
            stateColors = new Dictionary<enMarkerState, Color>
            {
                { enMarkerState.Disabled, Color.Gray },
                { enMarkerState.Available, Color.FromArgb(255, 0, 111, 180) },
                { enMarkerState.HighlightedAvailable, Color.Red },
                { enMarkerState.HighlightedDisabled, Color.Red },
                { enMarkerState.UnfilteredAvailable, Color.FromArgb(70, 0, 111, 180) },
                { enMarkerState.UnfilteredDisabled, Color.FromArgb(70, 128, 128, 128) }
            };
            // Set before sizing so that CreateBitmap reads a valid state. A marker starts as
            // Available, which is the colour the SVG is recoloured from on the first state change.
            State = enMarkerState.Available;

            // Set up bitmap
            Width = width;
            Height = height;
            Bitmap = new Bitmap(width, height);
            Visible = true;
            CreateBitmap();
        }

        /// <summary>
        /// Loads standard image from Resources, scales it to width/height, applies label to standard image
        /// </summary>
        private void CreateBitmap()
        {
            // This guards the calls made by the Width/Height setters during construction, before
            // Bitmap and svgMarker are ready.
            if (Bitmap == null || svgMarker == null)
            {
                return;
            }
            // The SVG is rasterised again at the current size, so any earlier label drawn on the
            // bitmap is dropped.
            Bitmap = svgMarker.GetBitmap(Width, Height);
            // Filtered-out markers, and markers without a label, show only the plain graphic.
            if (IsFilteredOut || string.IsNullOrEmpty(label))
            {
                return;
            }
            using (Graphics g = Graphics.FromImage(Bitmap))
            {
                SizeF textSize = g.MeasureString(label, Control.DefaultFont);
                // The font is scaled so the label spans 80% of the marker width, leaving a 10%
                // margin on each side. For example, Width 40 and a label measuring 20 px at the
                // default 8.25 pt give a scale of 1.6, so the font becomes 13.2 pt.
                float widthScale = (Width * 0.8f) / textSize.Width;
                float fontSize = Control.DefaultFont.Size * widthScale;
                Font labelFont = new Font(Control.DefaultFont.FontFamily, fontSize);
                PointF labelPosition = new PointF(Width * 0.1f, Height * 0.1f);
                DrawLabel(g, labelFont, labelPosition);
            }
        }

        private void DrawLabel(Graphics g, Font labelFont, PointF labelPosition)
        {
            g.SmoothingMode = SmoothingMode.HighQuality;
            using (SolidBrush brush = new SolidBrush(Color.White))
            {
                g.DrawString(this.label, labelFont, brush, labelPosition);
            }
        }

        /// <summary>
        /// Fetches a different marker graphic based on the new marker state
        /// </summary>
        /// <param name="newState">New marker state</param>
        public void SetState(enMarkerState newState)
        {
            // Recolouring only on a real change keeps ReplaceColor's "from" colour matching what
            // the SVG currently holds.
            if (newState != State)
            {
                // This must run before State is updated, since the old state's colour is the one
                // searched for in the SVG.
                svgMarker.ReplaceColor(stateColors[State], stateColors[newState]);
                State = newState;
                CreateBitmap();
            }
        }

        /// <summary>
        /// Checks whether the position that the mouse cursor with the clicked pixel hovers over
        /// is covered by the round and triangle portion of the marker
        /// </summary>
        /// <param name="point">Cursor position</param>
        /// <returns>True if the marker covers the mouse position</returns>
        public bool IsOnMarker(PointF point)
        {
            // This is a bounding-box test with the right and bottom edges exclusive. The hit test
            // below works in coordinates relative to Location.
            if (point.X < Location.X || point.Y < Location.Y || point.X >= (Location.X + Width) || point.Y >= (Location.Y + Height))
            {
                return false;
            }

            float x = point.X - Location.X;
            float y = point.Y - Location.Y;

            double diameter = Width / 2.0;
            // This is the height of the round head. With Height 26, the head is the top 6 px and
            // the pointed part the remaining 20 px.
            double roundpart = fractionCircularPortion * Height;
            if (y < roundpart)
            {
                // Inside the head, the point must lie within a circle of radius `diameter` centred
                // at (diameter, diameter).
                return (Math.Sqrt(Math.Pow(diameter - x, 2) + Math.Pow(diameter - y, 2)) <= diameter);
            }
            // This is the half-width-to-height ratio of the triangle whose tip sits at the bottom
            // edge. A point is inside when its horizontal offset from the centre, divided by its
            // distance to the bottom, is at most this ratio.
            double deg = diameter / (Height - roundpart);
            return (Math.Abs(diameter - x) / (Height - y) <= deg);
        }

        /// <summary>
        /// Checks whether the bounding box of the unit marker overlaps the given rectangle.
        /// Only checks the bounding box, not whether the unit marker is really partially covered. 
        /// </summary>
        /// <param name="rect">Rectangle position</param>
        /// <returns>True if the bounding box of the marker overlaps the given rect</returns>
        public bool IsInRectangle(RectangleF rect)
        {
            // The edges use strict comparisons, so a rectangle that only touches the marker's
            // border still counts as overlapping.
            if (rect.Left > this.Location.X + Width || rect.Top > this.Location.Y + Height)
            {
                return false;
            }
            if (rect.Left + rect.Width < this.Location.X || rect.Top + rect.Height < this.Location.Y)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Releases the resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            Bitmap?.Dispose();
        }

    } // end class UnitMarker

} // end of namespace Branelor.CMOS.SpikeSorter.ResultsView
