/*
 * Holds the progress of one region of interest and notifies listeners when a displayed value is
 * assigned. Index, NumSensors and Color are fixed at construction. State, TotalElapsedTime,
 * NumUnits, ClientName, CurrentAction and ShowClientName each raise EvtReset on every assignment,
 * even when the value is unchanged. StartTime and LogEntries raise nothing, so UpdateTime is what
 * turns a start time into a visible elapsed time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Branelor.CMOS.SpikeSorter.RoiView
{
    public class RoiProgressInfo
    {
        public int Index { get; }
        public int NumSensors { get; }
        public Color Color { get; }
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Raised synchronously on the assigning thread. It carries no indication of which property
        /// changed, so handlers re-read every value they show.
        /// </summary>
        public event EventHandler EvtReset;

        private enState state;
        public enState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                EvtReset?.Invoke(this, EventArgs.Empty);
            }
        }

        private TimeSpan totalElapsedTime;
        public TimeSpan TotalElapsedTime
        {
            get
            {
                return totalElapsedTime;
            }
            set
            {
                totalElapsedTime = value;
                EvtReset?.Invoke(this, EventArgs.Empty);
            }
        }

        private int numUnits;
        public int NumUnits
        {
            get
            {
                return numUnits;
            }
            set
            {
                numUnits = value;
                EvtReset?.Invoke(this, EventArgs.Empty);
            }
        }

        private string clientName;
        public string ClientName
        {
            get
            {
                return clientName;
            }
            set
            {
                clientName = value;
                EvtReset?.Invoke(this, EventArgs.Empty);
            }
        }

        private enCurrentAction currentAction;
        public enCurrentAction CurrentAction
        {
            get
            {
                return currentAction;
            }
            set
            {
                currentAction = value;
                EvtReset?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Created once in the constructor and never replaced; adding entries raises no EvtReset.
        /// </summary>
        public List<string> LogEntries { get; }

        private bool showRemoteClient;
        public bool ShowClientName
        {
            get
            {
                return showRemoteClient;
            }
            set
            {
                showRemoteClient = value;
                EvtReset?.Invoke(this, EventArgs.Empty);
            }
        }

        public enum enState
        {
            Pending,
            InProgress,
            Finished,
            Error
        }

        public enum enCurrentAction
        {
            None,
            NoChange,
            PCA,
            PCAProjection,
            ICA,
            UnitIdentification,
        }

        /// <summary>
        /// Initial values go through the raising setters, but no handler can be attached yet, so no
        /// event fires during construction. NumUnits, ShowClientName and TotalElapsedTime keep
        /// their defaults of 0, false and zero.
        /// </summary>
        public RoiProgressInfo(int index, int numSensors, Color color)
        {
            Index = index;
            NumSensors = numSensors;
            Color = color;
            State = enState.Pending;
            ClientName = "Localhost";
            CurrentAction = enCurrentAction.None;
            LogEntries = new List<string>();
        }

        /// <summary>
        /// Recomputes elapsed time as local time now minus StartTime and raises EvtReset through
        /// the setter, so each call refreshes any attached view. StartTime has to be set before the
        /// first call.
        /// </summary>
        public void UpdateTime()
        {
            TotalElapsedTime = DateTime.Now - StartTime;
        }

        /// <summary>
        /// Maps a log entry's action type to a display action. None, Error and Info entries map to
        /// NoChange rather than None, and any value outside the listed cases throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static enCurrentAction GetCurrentAction(LogEventArgs.enActionType actionType)
        {
            switch (actionType)
            {
                case LogEventArgs.enActionType.None:
                case LogEventArgs.enActionType.Error:
                case LogEventArgs.enActionType.Info:
                    return enCurrentAction.NoChange;
                case LogEventArgs.enActionType.PCA:
                    return enCurrentAction.PCA;
                case LogEventArgs.enActionType.PCAProjection:
                    return enCurrentAction.PCAProjection;
                case LogEventArgs.enActionType.ICA:
                    return enCurrentAction.ICA;
                case LogEventArgs.enActionType.UnitIdentification:
                    return enCurrentAction.UnitIdentification;
                default:
                    throw new ArgumentOutOfRangeException("actionType", actionType, null);
            }
        }
    }
}
