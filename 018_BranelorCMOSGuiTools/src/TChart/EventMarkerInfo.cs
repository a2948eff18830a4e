using System;
using System.Drawing;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// An event entity of an event stream together with how its markers look on the charts, so that several charts
    /// draw the same event alike.
    /// </summary>
    public class EventMarkerInfo
    {
        /// <summary>
        /// Creates the info.
        /// </summary>
        /// <param name="displayMarkerID">ID of the marker entity on the charts.</param>
        /// <param name="streamID">ID of the event stream.</param>
        /// <param name="eventID">ID of the event entity in the stream.</param>
        public EventMarkerInfo(int displayMarkerID, Guid streamID, int eventID)
        {
            DisplayMarkerID = displayMarkerID;
            StreamID = streamID;
            EventID = eventID;
        }

        /// <summary>
        /// ID of the marker entity on the charts.
        /// </summary>
        public int DisplayMarkerID { get; set; }

        /// <summary>
        /// Colour of the markers.
        /// </summary>
        public Color DisplayMarkerColor { get; set; } = Color.Red;

        /// <summary>
        /// Shape of the markers.
        /// </summary>
        public MarkerTool.enPointerStyle DisplayPointerStyle { get; set; } = MarkerTool.enPointerStyle.LineVertical;

        /// <summary>
        /// Size of the markers (line width, flag size) in pixels.
        /// </summary>
        public Size DisplayPointerSize { get; set; } = new Size(1, 5);

        /// <summary>
        /// ID of the event stream.
        /// </summary>
        public Guid StreamID { get; set; }

        /// <summary>
        /// ID of the event entity in the stream.
        /// </summary>
        public int EventID { get; set; }
    }
}
