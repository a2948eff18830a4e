using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// One ROI cursor of a sensor array: its ID, the sensors it covers and how it is drawn.
    /// </summary>
    public class SettingsRoi
    {
        /// <summary>
        /// Gets or sets the ID of the ROI (unique within its <see cref="SettingsRois"/>, from 1 up).
        /// </summary>
        public int RoiID { get; set; }

        /// <summary>
        /// Gets or sets the covered sensors.
        /// </summary>
        public Roi SensorRegion { get; set; } = new Roi(1, 1, 1, 1);

        /// <summary>
        /// Gets or sets whether dashed lines through the ROI's centre cross the whole array.
        /// </summary>
        public bool ShowCrossHairLines { get; set; } = true;

        /// <summary>
        /// Gets or sets the colour of the cursor frame.
        /// </summary>
        public Color Color { get; set; } = Color.Lime;
    }

    /// <summary>
    /// The ROI cursors of a <see cref="SensorArrayView"/>. Every change goes through here; changes
    /// made with notify raise the view's ROI events that the tools subscribe to.
    /// </summary>
    public class SettingsRois
    {
        /// <summary>
        /// Arguments of SensorArrayView.EvtSetRois: all ROIs after a set of ROIs was added.
        /// </summary>
        public class SetRoisEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the ROIs by ID.
            /// </summary>
            public Dictionary<int, SettingsRoi> Settings { get; private set; }

            /// <summary>
            /// Initializes the arguments.
            /// </summary>
            public SetRoisEventArgs(Dictionary<int, SettingsRoi> settings)
            {
                Settings = settings;
            }
        }

        /// <summary>
        /// Arguments of SensorArrayView.EvtRemoveRois: all ROIs were removed.
        /// </summary>
        public class RemoveRoisEventArgs : EventArgs
        {
        }

        /// <summary>
        /// The kind of a change.
        /// </summary>
        internal enum enChange
        {
            Add,
            Remove,
            Move,
            Size,
            Set,
            RemoveAll
        }

        /// <summary>
        /// One change: the ROI (null for Set and RemoveAll), its region before the change (Move and
        /// Size), and whether the tools are to be told.
        /// </summary>
        internal class ChangeEventArgs : EventArgs
        {
            internal ChangeEventArgs(enChange change, SettingsRoi roi, Roi previous, bool notify)
            {
                Change = change;
                Roi = roi;
                Previous = previous;
                Notify = notify;
            }

            internal enChange Change { get; }

            internal SettingsRoi Roi { get; }

            internal Roi Previous { get; }

            internal bool Notify { get; }
        }

        private readonly Dictionary<int, SettingsRoi> rois = new Dictionary<int, SettingsRoi>();

        /// <summary>
        /// Raised after every change, with or without notify.
        /// </summary>
        internal event Action<ChangeEventArgs> EvtChanged;

        /// <summary>
        /// Gets the template of new ROI cursors: size of SensorRegion, cross-hair lines and colour.
        /// </summary>
        public SettingsRoi DefaultRoiCursor { get; } = new SettingsRoi();

        /// <summary>
        /// Gets a copy of the ROI table by ID.
        /// </summary>
        public Dictionary<int, SettingsRoi> Rois
        {
            get
            {
                lock (rois)
                {
                    return new Dictionary<int, SettingsRoi>(rois);
                }
            }
        }

        /// <summary>
        /// Adds an ROI cursor over <paramref name="roi"/> (copied) with the next free ID.
        /// </summary>
        /// <param name="roi">The covered sensors.</param>
        /// <param name="notify">True raises SensorArrayView.EvtRoiCursorAdd.</param>
        /// <returns>The ID of the new ROI.</returns>
        public int AddRoi(Roi roi, bool notify)
        {
            SettingsRoi settings;
            lock (rois)
            {
                settings = CreateRoi(roi);
            }
            Raise(enChange.Add, settings, null, notify);
            return settings.RoiID;
        }

        /// <summary>
        /// Adds one ROI cursor per region and then reports the whole table once.
        /// </summary>
        /// <param name="regions">The covered sensors of the new ROIs.</param>
        /// <param name="notify">True raises SensorArrayView.EvtSetRois.</param>
        public void SetRois(List<Roi> regions, bool notify)
        {
            lock (rois)
            {
                foreach (Roi roi in regions)
                {
                    CreateRoi(roi);
                }
            }
            Raise(enChange.Set, null, null, notify);
        }

        /// <summary>
        /// Removes one ROI; an unknown ID does nothing.
        /// </summary>
        /// <param name="id">The ROI's ID.</param>
        /// <param name="notify">True raises SensorArrayView.EvtRoiCursorRemove.</param>
        public void RemoveRoi(int id, bool notify)
        {
            SettingsRoi settings;
            lock (rois)
            {
                if (!rois.TryGetValue(id, out settings))
                {
                    return;
                }
                rois.Remove(id);
            }
            Raise(enChange.Remove, settings, null, notify);
        }

        /// <summary>
        /// Removes all ROIs.
        /// </summary>
        /// <param name="notify">True raises SensorArrayView.EvtRemoveRois.</param>
        public void RemoveRois(bool notify)
        {
            lock (rois)
            {
                rois.Clear();
            }
            Raise(enChange.RemoveAll, null, null, notify);
        }

        /// <summary>
        /// Gives an ROI a new position or size; an unknown ID or an unchanged region does nothing.
        /// </summary>
        /// <param name="id">The ROI's ID.</param>
        /// <param name="region">The new region (copied).</param>
        /// <param name="notify">True raises SensorArrayView.EvtRoiCursorPos (position changed) or
        /// EvtRoiCursorSize (only the size changed).</param>
        public void SetRoiRegion(int id, Roi region, bool notify)
        {
            SetRoiRegion(id, region, null, notify);
        }

        /// <summary>
        /// As <see cref="SetRoiRegion(int, Roi, bool)"/>, but compares with <paramref name="previous"/>
        /// (the region before a mouse drag that already moved the cursor) instead of the current region.
        /// </summary>
        internal void SetRoiRegion(int id, Roi region, Roi previous, bool notify)
        {
            SettingsRoi settings;
            lock (rois)
            {
                if (!rois.TryGetValue(id, out settings))
                {
                    return;
                }
                previous = previous ?? settings.SensorRegion;
                settings.SensorRegion = region.Copy();
            }
            if (previous.Equals(region))
            {
                return;
            }
            bool moved = previous.Left != region.Left || previous.Top != region.Top;
            Raise(moved ? enChange.Move : enChange.Size, settings, previous.Copy(), notify);
        }

        private SettingsRoi CreateRoi(Roi roi)
        {
            int id = 1;
            while (rois.ContainsKey(id))
            {
                id++;
            }
            var settings = new SettingsRoi
            {
                RoiID = id,
                SensorRegion = roi.Copy(),
                ShowCrossHairLines = DefaultRoiCursor.ShowCrossHairLines,
                Color = DefaultRoiCursor.Color
            };
            rois.Add(id, settings);
            return settings;
        }

        private void Raise(enChange change, SettingsRoi roi, Roi previous, bool notify)
        {
            EvtChanged?.Invoke(new ChangeEventArgs(change, roi, previous, notify));
        }
    }
}
