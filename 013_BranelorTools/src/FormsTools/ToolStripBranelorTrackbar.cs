using System;
using System.Windows.Forms;

namespace Branelor.FormsTools
{
    /// <summary>
    /// A TrackBar that can be placed on a ToolStrip, ranging from 0 to 100 (e.g. a percentage).
    /// </summary>
    public class ToolStripBranelorTrackbar : ToolStripControlHost
    {
        /// <summary>
        /// Creates the item with a new TrackBar from 0 to 100 without tick marks, so that it fits
        /// the height of a ToolStrip.
        /// </summary>
        public ToolStripBranelorTrackbar()
            : base(new TrackBar
            {
                Minimum = 0,
                Maximum = 100,
                TickStyle = TickStyle.None,
                AutoSize = false,
                SmallChange = 1,
                LargeChange = 10
            })
        {
        }

        /// <summary>
        /// The hosted control.
        /// </summary>
        public TrackBar TrackBarControl => (TrackBar)Control;

        /// <summary>
        /// Raised when Value changes, by the user or in code.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// The position, from 0 to 100.
        /// </summary>
        public int Value
        {
            get => TrackBarControl.Value;
            set => TrackBarControl.Value = value;
        }

        /// <summary>
        /// Forwards the control's ValueChanged event.
        /// </summary>
        protected override void OnSubscribeControlEvents(Control control)
        {
            base.OnSubscribeControlEvents(control);
            ((TrackBar)control).ValueChanged += OnControlValueChanged;
        }

        /// <summary>
        /// Stops forwarding the control's ValueChanged event.
        /// </summary>
        protected override void OnUnsubscribeControlEvents(Control control)
        {
            base.OnUnsubscribeControlEvents(control);
            ((TrackBar)control).ValueChanged -= OnControlValueChanged;
        }

        private void OnControlValueChanged(object sender, EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }
    }
}
