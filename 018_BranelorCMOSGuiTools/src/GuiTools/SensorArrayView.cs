using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Branelor.DataStream;
using Branelor.FormsTools;

namespace Branelor.CMOS.GuiTools
{
    /// <summary>
    /// The sensor chip view of the tools: a <see cref="MeaField"/> with the map, legend, network
    /// overlay and ROI cursors, under a tool strip whose groups the tools switch on: ROI cursors,
    /// threshold, colour range, sensor selection by spike count, image saving and the settings
    /// dialog. Every change a user makes comes out through the Evt... events; the Set... methods
    /// change the view without raising them.
    /// </summary>
    public class SensorArrayView : UserControl
    {
        /// <summary>
        /// Commands of the tool strip buttons.
        /// </summary>
        public enum enCommand
        {
            /// <summary>The settings button (open the sensor array settings).</summary>
            Settings,
            /// <summary>Select sensors at the activity peaks.</summary>
            ExtractActivityPeaks,
            /// <summary>Open the sensor selection settings.</summary>
            ConfigSensorSelection,
            /// <summary>The settings button, as the spike explorer names it.</summary>
            SensorArrayCnf,
            /// <summary>The settings button, as the raw data explorer names it.</summary>
            ColorMap
        }

        /// <summary>
        /// Arguments of <see cref="EvtControl"/>.
        /// </summary>
        public class ControlEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the command.
            /// </summary>
            public enCommand Command { get; private set; }

            /// <summary>
            /// Initializes the arguments.
            /// </summary>
            public ControlEventArgs(enCommand command)
            {
                Command = command;
            }
        }

        /// <summary>
        /// Arguments of <see cref="EvtRange"/>: the colour range in <see cref="ColorMapUnit"/>.
        /// </summary>
        public class RangeEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the range.
            /// </summary>
            public decimal Range { get; private set; }

            /// <summary>
            /// Initializes the arguments.
            /// </summary>
            public RangeEventArgs(decimal range)
            {
                Range = range;
            }
        }

        /// <summary>
        /// Arguments of <see cref="EvtThreshold"/>.
        /// </summary>
        public class ThresholdEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the threshold factor.
            /// </summary>
            public decimal Factor { get; private set; }

            /// <summary>
            /// Initializes the arguments.
            /// </summary>
            public ThresholdEventArgs(decimal factor)
            {
                Factor = factor;
            }
        }

        /// <summary>
        /// Arguments of <see cref="EvtSensorSelectionThreshold"/>.
        /// </summary>
        public class SensorSelectionThresholdEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the minimum spike count.
            /// </summary>
            public int Threshold { get; private set; }

            /// <summary>
            /// Initializes the arguments.
            /// </summary>
            public SensorSelectionThresholdEventArgs(int threshold)
            {
                Threshold = threshold;
            }
        }

        /// <summary>
        /// Arguments of <see cref="EvtRoiCursorPos"/>.
        /// </summary>
        public class RoiCursorPosEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the ID of the ROI.
            /// </summary>
            public int ID { get; private set; }

            /// <summary>
            /// Gets the covered sensors after the move.
            /// </summary>
            public Roi NewSensorRegion { get; private set; }

            /// <summary>
            /// Gets the covered sensors before the move.
            /// </summary>
            public Roi PreviousSensorRegion { get; private set; }

            /// <summary>
            /// Initializes the arguments.
            /// </summary>
            public RoiCursorPosEventArgs(int id, Roi newSensorRegion, Roi previousSensorRegion)
            {
                ID = id;
                NewSensorRegion = newSensorRegion;
                PreviousSensorRegion = previousSensorRegion;
            }
        }

        private readonly MeaField meaField;
        private readonly ToolStrip toolStrip;
        private readonly List<ToolStripItem> roiItems;
        private readonly List<ToolStripItem> thresholdItems;
        private readonly List<ToolStripItem> rangeItems;
        private readonly List<ToolStripItem> sensorSelectionItems;
        private readonly ToolStripButton buttonSaveImage;
        private readonly ToolStripButton buttonSettings;
        private readonly ToolStripLabel labelRange;
        private readonly ToolStripNumericUpDown numericRange;
        private readonly ToolStripNumericUpDown numericThreshold;
        private readonly ToolStripNumericUpDown numericSensorSelection;
        private Unit signalUnit = new Unit(enUnit.none);
        private Unit colorMapUnit = new Unit(enUnit.none);
        private bool suppressEvents;

        /// <summary>Raised by the tool strip buttons.</summary>
        public event Action<ControlEventArgs> EvtControl;

        /// <summary>Raised when the user changes the colour range.</summary>
        public event Action<RangeEventArgs> EvtRange;

        /// <summary>Raised when the user changes the threshold factor.</summary>
        public event Action<ThresholdEventArgs> EvtThreshold;

        /// <summary>Raised when the user changes the minimum spike count of the sensor selection.</summary>
        public event Action<SensorSelectionThresholdEventArgs> EvtSensorSelectionThreshold;

        /// <summary>Raised when an ROI cursor is added (by the mouse, or by SettingsRois.AddRoi with notify).</summary>
        public event Action<MeaField.RoiCursorEventArgs> EvtRoiCursorAdd;

        /// <summary>Raised when an ROI cursor is removed.</summary>
        public event Action<MeaField.RoiCursorEventArgs> EvtRoiCursorRemove;

        /// <summary>Raised when an ROI cursor changes its size but not its position.</summary>
        public event Action<MeaField.RoiCursorEventArgs> EvtRoiCursorSize;

        /// <summary>Raised when an ROI cursor moves.</summary>
        public event Action<RoiCursorPosEventArgs> EvtRoiCursorPos;

        /// <summary>Raised when a click selects a neuron of the network overlay.</summary>
        public event Action<MeaField.NeuronSelectionEventArgs> EvtNeuronSelection;

        /// <summary>Raised after <see cref="SetRois"/> added a set of ROIs, with all ROIs.</summary>
        public event Action<SettingsRois.SetRoisEventArgs> EvtSetRois;

        /// <summary>Raised after all ROIs were removed with notify.</summary>
        public event Action<SettingsRois.RemoveRoisEventArgs> EvtRemoveRois;

        /// <summary>
        /// Initializes the view with its tool strip hidden.
        /// </summary>
        public SensorArrayView()
        {
            meaField = new MeaField { Dock = DockStyle.Fill };
            meaField.SettingsRois.EvtChanged += OnSettingsRoisEvtChanged;
            meaField.EvtNeuronSelection += e => EvtNeuronSelection?.Invoke(e);

            toolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, Visible = false };

            var buttonAddRoi = new ToolStripButton("Add ROI") { ToolTipText = "Add an ROI cursor (or click a sensor; right click removes)" };
            buttonAddRoi.Click += (s, e) => AddRoiAtCentre();
            var buttonRemoveRoi = new ToolStripButton("Remove ROI") { ToolTipText = "Remove the last ROI cursor" };
            buttonRemoveRoi.Click += (s, e) =>
            {
                Dictionary<int, SettingsRoi> rois = SettingsRois.Rois;
                if (rois.Count > 0)
                {
                    SettingsRois.RemoveRoi(rois.Keys.Max(), true);
                }
            };
            roiItems = new List<ToolStripItem> { buttonAddRoi, buttonRemoveRoi, new ToolStripSeparator() };

            numericThreshold = CreateNumeric("Threshold factor (times the standard deviation)", 0, 1000, 1, 0.5m, 70);
            numericThreshold.ValueChanged += (s, e) => Raise(EvtThreshold, new ThresholdEventArgs(numericThreshold.Value));
            thresholdItems = new List<ToolStripItem> { new ToolStripLabel("Threshold"), numericThreshold, new ToolStripSeparator() };

            labelRange = new ToolStripLabel("Range");
            numericRange = CreateNumeric("Colour range", 0, 1000000000, 0, 1, 90);
            numericRange.ValueChanged += (s, e) => Raise(EvtRange, new RangeEventArgs(numericRange.Value));
            rangeItems = new List<ToolStripItem> { labelRange, numericRange, new ToolStripSeparator() };

            var buttonPeaks = new ToolStripButton("Select Peaks") { ToolTipText = "Select the sensors at the activity peaks" };
            buttonPeaks.Click += (s, e) => Raise(EvtControl, new ControlEventArgs(enCommand.ExtractActivityPeaks));
            numericSensorSelection = CreateNumeric("Minimum spike count of a selected sensor", 0, 1000000, 0, 1, 70);
            numericSensorSelection.ValueChanged += (s, e) => Raise(EvtSensorSelectionThreshold, new SensorSelectionThresholdEventArgs((int)numericSensorSelection.Value));
            var buttonSelectionSettings = new ToolStripButton("Selection...") { ToolTipText = "Sensor selection settings" };
            buttonSelectionSettings.Click += (s, e) => Raise(EvtControl, new ControlEventArgs(enCommand.ConfigSensorSelection));
            sensorSelectionItems = new List<ToolStripItem> { buttonPeaks, new ToolStripLabel("Min. Spikes"), numericSensorSelection, buttonSelectionSettings, new ToolStripSeparator() };

            buttonSaveImage = new ToolStripButton("Save Image") { ToolTipText = "Save the sensor array as an image" };
            buttonSaveImage.Click += (s, e) => SaveImage();
            buttonSettings = new ToolStripButton("Settings...") { ToolTipText = "Sensor array settings" };
            // The tools name this one button differently (Settings, SensorArrayCnf, ColorMap) and each
            // acts on its own name only, so all three are raised.
            buttonSettings.Click += (s, e) =>
            {
                Raise(EvtControl, new ControlEventArgs(enCommand.Settings));
                Raise(EvtControl, new ControlEventArgs(enCommand.SensorArrayCnf));
                Raise(EvtControl, new ControlEventArgs(enCommand.ColorMap));
            };

            toolStrip.Items.AddRange(roiItems.Concat(thresholdItems).Concat(rangeItems).Concat(sensorSelectionItems).ToArray());
            toolStrip.Items.Add(buttonSaveImage);
            toolStrip.Items.Add(buttonSettings);
            foreach (ToolStripItem item in toolStrip.Items)
            {
                item.Visible = false;
            }

            Controls.Add(meaField);
            Controls.Add(toolStrip);
            Dock = DockStyle.Fill;
            UpdateRangeLabel();
        }

        /// <summary>Gets or sets whether the tool strip is shown.</summary>
        public bool ToolStripVisible
        {
            get { return toolStrip.Visible; }
            set { toolStrip.Visible = value; }
        }

        /// <summary>Gets or sets whether the save image button is shown.</summary>
        public bool ToolStripSaveImageVisible
        {
            get { return buttonSaveImage.Visible; }
            set { buttonSaveImage.Visible = value; }
        }

        /// <summary>Gets or sets whether the settings button is shown.</summary>
        public bool ToolStripOpenSettingsDialogVisible
        {
            get { return buttonSettings.Visible; }
            set { buttonSettings.Visible = value; }
        }

        /// <summary>Gets or sets whether the ROI buttons are shown.</summary>
        public bool ToolStripRoiVisible
        {
            get { return roiItems[0].Visible; }
            set { SetVisible(roiItems, value); }
        }

        /// <summary>Gets or sets whether the threshold box is shown.</summary>
        public bool ToolStripThresholdVisible
        {
            get { return thresholdItems[0].Visible; }
            set { SetVisible(thresholdItems, value); }
        }

        /// <summary>Gets or sets whether the colour range box is shown.</summary>
        public bool ToolStripRangeVisible
        {
            get { return rangeItems[0].Visible; }
            set { SetVisible(rangeItems, value); }
        }

        /// <summary>Gets or sets whether the sensor selection controls (peaks, minimum spikes, settings) are shown.</summary>
        public bool ToolStripSelectSensorsSpikesFixedSizeVisible
        {
            get { return sensorSelectionItems[0].Visible; }
            set { SetVisible(sensorSelectionItems, value); }
        }

        /// <summary>Gets or sets whether ROI cursors can be resized with the mouse.</summary>
        public bool EnableRoiResize
        {
            get { return meaField.EnableRoiResize; }
            set { meaField.EnableRoiResize = value; }
        }

        /// <summary>Gets or sets whether clicks on somata select neurons.</summary>
        public MeaField.enNeuronSelection NeuronSelection
        {
            get { return meaField.NeuronSelection; }
            set { meaField.NeuronSelection = value; }
        }

        /// <summary>Gets or sets which sensors an ROI cursor may be put on.</summary>
        public MeaField.enSensorSelection SensorSelection
        {
            get { return meaField.SensorSelection; }
            set { meaField.SensorSelection = value; }
        }

        /// <summary>Gets or sets how many ROI cursors the mouse may place.</summary>
        public MeaField.enSiteSelection SiteSelection
        {
            get { return meaField.SiteSelection; }
            set { meaField.SiteSelection = value; }
        }

        /// <summary>Gets or sets how the map is scaled to the screen.</summary>
        public InterpolationMode BitMapInterpolationMode
        {
            get { return meaField.BitMapInterpolationMode; }
            set { meaField.BitMapInterpolationMode = value; }
        }

        /// <summary>Gets or sets the unit of the map values (and of <see cref="SetToolStripRange"/>).</summary>
        public Unit SignalUnit
        {
            get { return signalUnit; }
            set
            {
                signalUnit = value ?? new Unit(enUnit.none);
                UpdateRangeLabel();
            }
        }

        /// <summary>Gets or sets the unit of the colour range box (and of <see cref="EvtRange"/>).</summary>
        public Unit ColorMapUnit
        {
            get { return colorMapUnit; }
            set
            {
                colorMapUnit = value ?? new Unit(enUnit.none);
                UpdateRangeLabel();
            }
        }

        /// <summary>Gets the ROI cursors.</summary>
        public SettingsRois SettingsRois => meaField.SettingsRois;

        /// <summary>Gets the regions of the ROI cursors by ID.</summary>
        public Dictionary<int, Roi> RoisDict => SettingsRois.Rois.ToDictionary(r => r.Key, r => r.Value.SensorRegion);

        /// <summary>Gets the regions of the ROI cursors in ID order.</summary>
        public List<Roi> Rois => SettingsRois.Rois.OrderBy(r => r.Key).Select(r => r.Value.SensorRegion).ToList();

        /// <summary>
        /// Shows a map (see <see cref="MapCreator"/>); a copy is kept.
        /// </summary>
        /// <param name="map">The map.</param>
        /// <param name="isRunning">True while a movie plays: the map is painted at once instead of
        /// with the next paint.</param>
        public void SetMap(Bitmap map, bool isRunning)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<Bitmap, bool>(SetMap), map, isRunning);
                return;
            }
            meaField.SetMap(map);
            if (isRunning)
            {
                meaField.Refresh();
            }
            else
            {
                meaField.Invalidate();
            }
        }

        /// <summary>
        /// Removes the map.
        /// </summary>
        public void ClearMap()
        {
            Ui(() => meaField.ClearMap());
        }

        /// <summary>
        /// Sets the legend: the texts at its ends and its colours from low to high.
        /// </summary>
        public void SetLegend(string min, string max, List<Color> colors)
        {
            Ui(() => meaField.SetLegend(min, max, colors));
        }

        /// <summary>
        /// Shows or hides the legend.
        /// </summary>
        public void SetLegendVisible(bool visible)
        {
            Ui(() => meaField.LegendVisible = visible);
        }

        /// <summary>
        /// Sets the colour range box from a value in <see cref="SignalUnit"/>, without
        /// <see cref="EvtRange"/>.
        /// </summary>
        public void SetToolStripRange(long range)
        {
            int exponent = signalUnit.Exponent - colorMapUnit.Exponent;
            decimal value = (decimal)(range * Math.Pow(10, exponent));
            Ui(() => SetSilently(numericRange, value));
        }

        /// <summary>
        /// Sets the number of decimals of the colour range box.
        /// </summary>
        public void SettoolStripRangeDecimalPlaces(int decimals)
        {
            numericRange.DecimalPlaces = decimals;
            numericRange.Increment = (decimal)Math.Pow(10, -decimals);
        }

        /// <summary>
        /// Sets the threshold box, without <see cref="EvtThreshold"/>.
        /// </summary>
        public void SetToolStripThreshold(decimal factor)
        {
            Ui(() => SetSilently(numericThreshold, factor));
        }

        /// <summary>
        /// Sets the minimum spike count box, without <see cref="EvtSensorSelectionThreshold"/>.
        /// </summary>
        public void SetSensorSelectionThreshold(int threshold)
        {
            Ui(() => SetSilently(numericSensorSelection, threshold));
        }

        /// <summary>
        /// Enables or disables the tool strip and the mouse.
        /// </summary>
        public void Enable(bool enable)
        {
            Ui(() =>
            {
                toolStrip.Enabled = enable;
                meaField.Interactive = enable;
            });
        }

        /// <summary>
        /// Sets the neurons of the network overlay (keyed by neuron ID).
        /// </summary>
        public void SetNetworkLocations(Dictionary<int, Base.NeuronLayout> layouts)
        {
            Ui(() => meaField.SetNetwork(layouts));
        }

        /// <summary>
        /// Removes the network overlay.
        /// </summary>
        public void ClearNetworkLocations()
        {
            Ui(() => meaField.SetNetwork(null));
        }

        /// <summary>
        /// Marks one neuron of the network overlay as selected.
        /// </summary>
        public void SetNetworkNeuronSelected(int id)
        {
            Ui(() => meaField.SetNeuronSelected(id));
        }

        /// <summary>
        /// Sets what the network overlay shows.
        /// </summary>
        public void SetNetworkView(NeuronLayout.enViewMode mode)
        {
            Ui(() => meaField.SetNetworkView(mode));
        }

        /// <summary>
        /// Adds one ROI cursor per region and raises <see cref="EvtSetRois"/> once.
        /// </summary>
        public void SetRois(List<Roi> rois)
        {
            SettingsRois.SetRois(rois, true);
        }

        /// <summary>
        /// Removes all ROI cursors; with notify <see cref="EvtRemoveRois"/> is raised.
        /// </summary>
        public void RemoveRois(bool notify)
        {
            SettingsRois.RemoveRois(notify);
        }

        private void OnSettingsRoisEvtChanged(SettingsRois.ChangeEventArgs e)
        {
            if (!e.Notify)
            {
                return;
            }
            switch (e.Change)
            {
                case SettingsRois.enChange.Add:
                    EvtRoiCursorAdd?.Invoke(new MeaField.RoiCursorEventArgs(e.Roi.RoiID, e.Roi.SensorRegion));
                    break;
                case SettingsRois.enChange.Remove:
                    EvtRoiCursorRemove?.Invoke(new MeaField.RoiCursorEventArgs(e.Roi.RoiID, e.Roi.SensorRegion));
                    break;
                case SettingsRois.enChange.Size:
                    EvtRoiCursorSize?.Invoke(new MeaField.RoiCursorEventArgs(e.Roi.RoiID, e.Roi.SensorRegion));
                    break;
                case SettingsRois.enChange.Move:
                    EvtRoiCursorPos?.Invoke(new RoiCursorPosEventArgs(e.Roi.RoiID, e.Roi.SensorRegion, e.Previous));
                    break;
                case SettingsRois.enChange.Set:
                    EvtSetRois?.Invoke(new SettingsRois.SetRoisEventArgs(SettingsRois.Rois));
                    break;
                case SettingsRois.enChange.RemoveAll:
                    EvtRemoveRois?.Invoke(new SettingsRois.RemoveRoisEventArgs());
                    break;
            }
        }

        private void AddRoiAtCentre()
        {
            Frame chip = meaField.Chip;
            if (chip == null || (SiteSelection == MeaField.enSiteSelection.SingleSite && SettingsRois.Rois.Count > 0))
            {
                return;
            }
            Roi size = SettingsRois.DefaultRoiCursor.SensorRegion;
            int width = Math.Min(Math.Max(1, size.Width), chip.Width);
            int height = Math.Min(Math.Max(1, size.Height), chip.Height);
            SettingsRois.AddRoi(new Roi(chip.Left + (chip.Width - width) / 2, chip.Top + (chip.Height - height) / 2, width, height), true);
        }

        private void SaveImage()
        {
            using (var dialog = new SaveFileDialog { Filter = "PNG image (*.png)|*.png|Bitmap (*.bmp)|*.bmp|JPEG image (*.jpg)|*.jpg", FileName = "SensorArray" })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                ImageFormat format = dialog.FilterIndex == 2 ? ImageFormat.Bmp : dialog.FilterIndex == 3 ? ImageFormat.Jpeg : ImageFormat.Png;
                using (Bitmap image = meaField.Render())
                {
                    image.Save(dialog.FileName, format);
                }
            }
        }

        private void UpdateRangeLabel()
        {
            string unit = UnitText(colorMapUnit);
            labelRange.Text = unit.Length > 0 ? "Range [" + unit + "]" : "Range";
        }

        /// <summary>
        /// A unit with its exponent as prefix, e.g. V with -6 as "µV".
        /// </summary>
        internal static string UnitText(Unit unit)
        {
            if (unit == null || unit.Symbol.Length == 0)
            {
                return "";
            }
            switch (unit.Exponent)
            {
                case 0: return unit.Symbol;
                case -3: return "m" + unit.Symbol;
                case -6: return "µ" + unit.Symbol;
                case -9: return "n" + unit.Symbol;
                case 3: return "k" + unit.Symbol;
                default: return "1e" + unit.Exponent + " " + unit.Symbol;
            }
        }

        private static ToolStripNumericUpDown CreateNumeric(string toolTip, decimal min, decimal max, int decimals, decimal increment, int width)
        {
            var numeric = new ToolStripNumericUpDown { ToolTipText = toolTip, AutoSize = false, Size = new Size(width, 23) };
            numeric.Minimum = min;
            numeric.Maximum = max;
            numeric.DecimalPlaces = decimals;
            numeric.Increment = increment;
            return numeric;
        }

        private static void SetVisible(List<ToolStripItem> items, bool visible)
        {
            foreach (ToolStripItem item in items)
            {
                item.Visible = visible;
            }
        }

        private void SetSilently(ToolStripNumericUpDown numeric, decimal value)
        {
            suppressEvents = true;
            try
            {
                numeric.Value = Math.Max(numeric.Minimum, Math.Min(numeric.Maximum, Math.Round(value, numeric.DecimalPlaces)));
            }
            finally
            {
                suppressEvents = false;
            }
        }

        private void Raise<T>(Action<T> handler, T args)
        {
            if (!suppressEvents)
            {
                handler?.Invoke(args);
            }
        }

        /// <summary>
        /// Runs a view change on the UI thread and repaints.
        /// </summary>
        private void Ui(Action action)
        {
            if (InvokeRequired)
            {
                Invoke(new Action(() => Ui(action)));
                return;
            }
            action();
            meaField.Invalidate();
        }
    }
}
