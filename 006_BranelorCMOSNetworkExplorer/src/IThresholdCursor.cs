/*
 * Declares a cursor contract with on/off and movable toggles, a double position and a moved event.
 */
using System;

namespace Branelor.CMOS.NetworkExplorer
{
    interface IThresholdCursor
    {
        void SetCursorActive(bool active);
        void SetCursorMovable(bool movable);
        double CursorPosition { get; set; }
        event EventHandler<CursorMovedEventArgs> EvtCursorMoved;
    }
}
