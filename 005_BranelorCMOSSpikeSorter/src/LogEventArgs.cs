/*
 * Carries one log message as event data, tagged either as global or as tied to one region of
 * interest, along with the kind of action that produced it.
 */
using System;

namespace Branelor.CMOS.SpikeSorter
{
    public class LogEventArgs : EventArgs
    {
        #region constructor/destructor

        /// <summary>
        /// Global messages get RoiIndex -1 and ActionType None, so the negative index also marks
        /// them.
        /// </summary>
        public LogEventArgs(string logEntry)
        {
            RoiIndex = -1;
            LogEntry = logEntry;
            MessageType = enMessageType.Global;
            ActionType = enActionType.None;

        }
        public LogEventArgs(int roiIndex, string logEntry, enActionType action)
        {
            RoiIndex = roiIndex;
            LogEntry = logEntry;
            MessageType = enMessageType.Roi;
            ActionType = action;
        }

       
        #endregion

        #region properties

        public  enum enActionType
        {
            None,
            Error,
            Info,
            PCA,
            PCAProjection,
            ICA,
            UnitIdentification
        }

        public enum enMessageType
        {
            Global,
            Roi
        }

        public enMessageType MessageType { get; }
        public string LogEntry { get;  }
        /// <summary>
        /// Unlike MessageType and LogEntry, these two can be changed after construction.
        /// </summary>
        public int RoiIndex { get; set; }
        public enActionType ActionType { get; set; }

        #endregion       
    }
}
