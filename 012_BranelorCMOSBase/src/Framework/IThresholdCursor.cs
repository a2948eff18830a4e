namespace Branelor.CMOS.Base
{
    /// <summary>
    /// A control with a threshold cursor the user can move. Implementers also raise an
    /// EvtCursorMoved event with the new position; its argument type belongs to the implementing
    /// tool, so the event is not part of this interface.
    /// </summary>
    public interface IThresholdCursor
    {
        /// <summary>
        /// Shows or hides the cursor.
        /// </summary>
        void SetCursorActive(bool active);

        /// <summary>
        /// Lets the user move the cursor, or fixes it.
        /// </summary>
        void SetCursorMovable(bool movable);

        /// <summary>
        /// The cursor position in axis units.
        /// </summary>
        double CursorPosition { get; set; }
    }
}
