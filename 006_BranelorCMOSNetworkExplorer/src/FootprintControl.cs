/*
 * Builds a user control for neuron footprints: a sensor array view above a conduction-velocity
 * histogram, with a toolbar to start processing, pick the footprint source, set the spike
 * threshold factor and pick the network view. User actions only raise events; the owner pushes
 * state back through the public Set methods, and each of those re-invokes itself on the UI thread
 * when called from elsewhere. Drop-down items are created from enum names and mapped back with
 * Enum.Parse. The selectable lists must therefore be filled before SetToolStripFootprintSource or
 * SetToolStripNetworkView can check an item. Threshold edits are debounced by a one-shot timer
 * before they are reported.
 */
namespace Branelor.CMOS.NetworkExplorer
{
    using Branelor.CMOS.GuiTools;
    using NeuronLayout = Branelor.CMOS.GuiTools.NeuronLayout;
    using Branelor.CMOS.NetworkExplorer.Properties;
    using Branelor.FormsTools;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class FootprintControl : UserControl
    {
        /// <summary>
        /// One-shot debounce timer for the threshold box. The callback-only constructor leaves it
        /// stopped until Change is first called.
        /// </summary>
        private System.Threading.Timer timerNumericUpDownThreshold;
        private ToolStrip toolStrip1;
        private SplitContainer splitContainer1;
        private ToolStripButton toolStripButtonProcessFootprints;
        private ToolStripSeparator toolStripSeparatorFootprint;
        private ToolStripLabel toolStripLabelThreshold;
        private ToolStripNumericUpDown toolStripNumericUpDownFootprintSpikeThreshold;
        private ToolStripLabel toolStripLabelStdDev;
        private ToolStripLabel toolStripLabelNeuronFootprint;
        private ToolStripSplitButton toolStripSplitButtonFootprintSource;
        private ToolStripSeparator toolStripSeparatorNetwork;
        private ToolStripSplitButton toolStripSplitButtonSelectNetworkView;
        private ToolStripLabel toolStripLabelNetworkView;
        /// <summary>
        /// Debounce delay in milliseconds. Every ValueChanged restarts the countdown, so a run of
        /// clicks 50 ms apart produces one report 100 ms after the last click.
        /// </summary>
        private int numericUpDownTimerValue = 100;
        private IContainer components = null;

        /// <summary>
        /// Raised when the process button is clicked, in any button image state. The control itself
        /// does not start or stop anything.
        /// </summary>
        public event Action EvtProcessDataClick;

        /// <summary>
        /// Raised from the debounce timer's callback on a thread-pool thread, not the UI thread.
        /// Handlers that touch controls must marshal their calls.
        /// </summary>
        public event Action<SpikeThresholdEventArgs> EvtSpikeThreshold;

        /// <summary>
        /// Raised with the enum value parsed from the clicked drop-down item's text.
        /// </summary>
        public event Action<NeuronFootprintSourceEventArgs> EvtNeuronFootprintSource;

        /// <summary>
        /// Raised when a network view item is clicked. The click alone does not check the item,
        /// change the icon or change the sensor array view.
        /// </summary>
        public event Action<NetworkViewEventArgs> EvtNetworkView;

        /// <summary>
        /// Upper pane, created in the constructor after InitializeComponent. It is configured for
        /// neuron selection only, with sensor and site selection off.
        /// </summary>
        public SensorArrayView SensorArray { get; private set; }

        /// <summary>
        /// Lower pane, set up with one-unit bins for conduction velocity in m/s.
        /// </summary>
        public TChartHistogram Histogram { get; private set; }

        public FootprintControl()
        {
            // Must run first, because it creates splitContainer1 and the threshold box that the
            // following lines use.
            this.InitializeComponent();
            this.timerNumericUpDownThreshold = new System.Threading.Timer(this.OnTimerNumericUpDownFootprintSpikeThreshold);
            this.SensorArray = new global::Branelor.CMOS.GuiTools.SensorArrayView();
            this.SensorArray.Dock = DockStyle.Fill;
            this.SensorArray.ToolStripVisible = true;
            this.SensorArray.ToolStripSaveImageVisible = true;
            this.SensorArray.ToolStripOpenSettingsDialogVisible = true;
            this.SensorArray.SetLegendVisible(false);
            this.SensorArray.NeuronSelection = global::Branelor.CMOS.GuiTools.MeaField.enNeuronSelection.Neuron;
            this.SensorArray.SensorSelection = global::Branelor.CMOS.GuiTools.MeaField.enSensorSelection.Off;
            this.SensorArray.SiteSelection = global::Branelor.CMOS.GuiTools.MeaField.enSiteSelection.Off;
            this.SensorArray.BitMapInterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            this.Histogram = new TChartHistogram();
            this.Histogram.BottomAxisLabel = "Conduction velocity [m/s]";
            this.Histogram.LeftAxisLabel = "Count";
            this.Histogram.BinWidth = 1;
            this.Histogram.Dock = DockStyle.Fill;
            // Subscribed only after InitializeComponent has set the initial value of 5.0, so that
            // start-up assignment never arms the timer or raises EvtSpikeThreshold.
            this.toolStripNumericUpDownFootprintSpikeThreshold.ValueChanged += OnToolStripNumericUpDownFootprintSpikeThresholdValueChanged;
            this.splitContainer1.Panel1.Controls.Add(this.SensorArray);
            this.splitContainer1.Panel2.Controls.Add(this.Histogram);
        }

        /// <summary>
        /// Maps the explorer state to which toolbar items and panes are enabled. Any state not
        /// listed below changes nothing and only invalidates the control.
        /// </summary>
        public void SetState(NetworkExplorerView.enState state)
        {
            if (this.InvokeRequired)
            {
                // Invoke blocks until the UI thread has run the same method with the same state.
                this.Invoke(new DelegateSetState(this.SetState), new object[] { state });
            }
            else
            {
                if (state == NetworkExplorerView.enState.ProcessData)
                {
                    this.toolStripButtonProcessFootprints.Enabled = false;
                    this.toolStripSplitButtonFootprintSource.Enabled = false;
                    this.toolStripNumericUpDownFootprintSpikeThreshold.Enabled = false;
                    this.toolStripSplitButtonSelectNetworkView.Enabled = false;
                    this.SensorArray.Enable(false);
                    this.Histogram.Enabled = false;
                }
                else if (state == NetworkExplorerView.enState.ExtractFootprints)
                {
                    // During extraction the process button shows the stop image and stays enabled,
                    // while every other item and both panes are locked.
                    this.toolStripButtonProcessFootprints.Image = Resources.CMOS_MEA_Control_stop_24;
                    this.toolStripButtonProcessFootprints.Enabled = true;
                    this.toolStripSplitButtonFootprintSource.Enabled = false;
                    this.toolStripNumericUpDownFootprintSpikeThreshold.Enabled = false;
                    this.toolStripSplitButtonSelectNetworkView.Enabled = false;
                    this.SensorArray.Enable(false);
                    this.Histogram.Enabled = false;
                }
                else if (state == NetworkExplorerView.enState.PlayMovie)
                {
                    // Movie playback locks only the process button and leaves source, threshold,
                    // view and both panes usable.
                    this.toolStripButtonProcessFootprints.Enabled = false;
                    this.toolStripSplitButtonFootprintSource.Enabled = true;
                    this.toolStripNumericUpDownFootprintSpikeThreshold.Enabled = true;
                    this.toolStripSplitButtonSelectNetworkView.Enabled = true;
                    this.SensorArray.Enable(true);
                    this.Histogram.Enabled = true;
                }
                else if (state == NetworkExplorerView.enState.Idle)
                {
                    // Restores the process image that ExtractFootprints replaced.
                    this.toolStripButtonProcessFootprints.Image = Resources.CMOS_MEA_Control_process;
                    this.toolStripButtonProcessFootprints.Enabled = true;
                    this.toolStripSplitButtonFootprintSource.Enabled = true;
                    this.toolStripNumericUpDownFootprintSpikeThreshold.Enabled = true;
                    this.toolStripSplitButtonSelectNetworkView.Enabled = true;
                    this.SensorArray.Enable(true);
                    this.Histogram.Enabled = true;
                }
                else if (state == NetworkExplorerView.enState.Disabled)
                {
                    this.toolStripButtonProcessFootprints.Enabled = false;
                    this.toolStripSplitButtonFootprintSource.Enabled = false;
                    this.toolStripNumericUpDownFootprintSpikeThreshold.Enabled = false;
                    this.toolStripSplitButtonSelectNetworkView.Enabled = false;
                    this.SensorArray.Enable(false);
                    this.Histogram.Enabled = false;
                }

                this.Invalidate();
            }
        }

        private void OnToolStripButtonProcessFootprintsClick(object sender, EventArgs e)
        {
            if (this.EvtProcessDataClick != null)
            {
                this.EvtProcessDataClick();
            }
        }

        private void OnToolStripNumericUpDownFootprintSpikeThresholdValueChanged(object sender, EventArgs e)
        {
            // The period of -1 makes the timer fire once, and each call pushes the due time back
            // to 100 ms from now.
            this.timerNumericUpDownThreshold.Change(this.numericUpDownTimerValue, -1);
        }

        /// <summary>
        /// Sets the threshold box programmatically without reporting the change back through
        /// EvtSpikeThreshold.
        /// </summary>
        public void SetToolStripSpikeThreshold(decimal factor)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetToolStripSpikeThreshold(this.SetToolStripSpikeThreshold), new object[] { factor });
            }
            else
            {
                // Detaching the handler keeps this assignment from arming the debounce timer.
                // Reattaching it afterwards restores normal reporting for user edits.
                this.toolStripNumericUpDownFootprintSpikeThreshold.ValueChanged -= OnToolStripNumericUpDownFootprintSpikeThresholdValueChanged;
                this.toolStripNumericUpDownFootprintSpikeThreshold.Value = factor;
                this.toolStripNumericUpDownFootprintSpikeThreshold.ValueChanged += OnToolStripNumericUpDownFootprintSpikeThresholdValueChanged;
            }
        }

        public class SpikeThresholdEventArgs : EventArgs
        {
            public double Factor { get; private set; }

            public SpikeThresholdEventArgs(decimal factor)
            {
                // The decimal from the box is stored as a double, so 5.0 becomes 5.0d.
                this.Factor = (double)factor;
            }
        }

        /// <summary>
        /// Reads the box's current value at firing time rather than the value that armed the timer,
        /// so only the latest edit is reported.
        /// </summary>
        private void OnTimerNumericUpDownFootprintSpikeThreshold(object o)
        {
            if (this.EvtSpikeThreshold != null)
            {
                this.EvtSpikeThreshold(new SpikeThresholdEventArgs(this.toolStripNumericUpDownFootprintSpikeThreshold.Value));
            }
        }

        /// <summary>
        /// Appends one drop-down item per enum value, using the enum name as the item text. Calling
        /// it twice adds the items twice, and an empty list adds nothing.
        /// </summary>
        public void SetToolStripSelectableFootprintSources(List<SettingsNetworkExplorer.enNeuronFootprintSource> types)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetSelectableFootprintSources(this.SetToolStripSelectableFootprintSources), new object[] { types });
            }
            else
            {
                for (int i = 0; i < types.Count; i++)
                {
                    this.toolStripSplitButtonFootprintSource.DropDownItems.Add(types[i].ToString());
                }
            }
        }

        public void SetToolStripFootprintSource(SettingsNetworkExplorer.enNeuronFootprintSource type)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetThresholdType(this.SetToolStripFootprintSource), new object[] { type });
            }
            else
            {
                // Checks the item whose text equals the enum name and unchecks all others. With
                // duplicate items, every copy gets checked. The loop casts every item to
                // ToolStripMenuItem.
                foreach (ToolStripMenuItem t in this.toolStripSplitButtonFootprintSource.DropDownItems)
                {
                    t.Checked = false;
                    if (t.ToString() == type.ToString())
                    {
                        t.Checked = true;
                    }
                }

                // A source other than the three handled here keeps the previous tooltip and image.
                if (type == SettingsNetworkExplorer.enNeuronFootprintSource.None)
                {
                    this.toolStripSplitButtonFootprintSource.ToolTipText = "Off";
                    this.toolStripSplitButtonFootprintSource.Image = Resources.CMOS_MEA_Control_generic_none_24;
                }
                else if (type == SettingsNetworkExplorer.enNeuronFootprintSource.SpikeAmplitude)
                {
                    this.toolStripSplitButtonFootprintSource.ToolTipText = "Footprint using Spike Amplitudes";
                    this.toolStripSplitButtonFootprintSource.Image = Resources.CMOS_MEA_Control_footprint_amplitude_24;
                }
                else if (type == SettingsNetworkExplorer.enNeuronFootprintSource.SpikeLatency)
                {
                    this.toolStripSplitButtonFootprintSource.ToolTipText = "Footprint using Spike Latencies";
                    this.toolStripSplitButtonFootprintSource.Image = Resources.CMOS_MEA_Control_footprint_latency_24;
                }
            }
        }

        public class NeuronFootprintSourceEventArgs : EventArgs
        {
            public SettingsNetworkExplorer.enNeuronFootprintSource Source { get; private set; }

            public NeuronFootprintSourceEventArgs(SettingsNetworkExplorer.enNeuronFootprintSource source)
            {
                this.Source = source;
            }
        }

        private void OnToolStripSplitButtonFootprintSourceDropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Converts the item text back to the enum. This works only because the items were
            // created from enum names, and text that names no member makes Enum.Parse throw.
            SettingsNetworkExplorer.enNeuronFootprintSource source = (SettingsNetworkExplorer.enNeuronFootprintSource)Enum.Parse(typeof(SettingsNetworkExplorer.enNeuronFootprintSource), e.ClickedItem.ToString());
            if (this.EvtNeuronFootprintSource != null)
            {
                this.EvtNeuronFootprintSource(new NeuronFootprintSourceEventArgs(source));
            }
        }

        /// <summary>
        /// Same pattern as the footprint sources: one item per enum name, appended on each call.
        /// </summary>
        public void SetToolStripSelectableNetworkViews(List<NeuronLayout.enViewMode> types)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetSelectableNetworkViews(this.SetToolStripSelectableNetworkViews), new object[] { types });
            }
            else
            {
                for (int i = 0; i < types.Count; i++)
                {
                    this.toolStripSplitButtonSelectNetworkView.DropDownItems.Add(types[i].ToString());
                }
            }
        }

        public void SetToolStripNetworkView(NeuronLayout.enViewMode mode)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new DelegateSetNetworkView(this.SetToolStripNetworkView), new object[] { mode });
            }
            else
            {
                foreach (ToolStripMenuItem t in this.toolStripSplitButtonSelectNetworkView.DropDownItems)
                {
                    t.Checked = false;
                    if (t.ToString() == mode.ToString())
                    {
                        t.Checked = true;
                    }
                }

                // Each handled mode gets its own tooltip and icon. An unhandled mode keeps the
                // previous ones but is still passed to the sensor array below.
                if (mode == NeuronLayout.enViewMode.None)
                {
                    this.toolStripSplitButtonSelectNetworkView.ToolTipText = "Off";
                    this.toolStripSplitButtonSelectNetworkView.Image = Resources.CMOS_MEA_Control_generic_none_24;
                }
                else if (mode == NeuronLayout.enViewMode.Soma)
                {
                    this.toolStripSplitButtonSelectNetworkView.ToolTipText = "Show Soma Locations";
                    this.toolStripSplitButtonSelectNetworkView.Image = Resources.CMOS_MEA_Control_network_soma_24;
                }
                else if (mode == NeuronLayout.enViewMode.Axon)
                {
                    this.toolStripSplitButtonSelectNetworkView.ToolTipText = "Show Axon Traces";
                    this.toolStripSplitButtonSelectNetworkView.Image = Resources.CMOS_MEA_Control_network_axon_24;
                }
                else if (mode == NeuronLayout.enViewMode.SomaAxon)
                {
                    this.toolStripSplitButtonSelectNetworkView.ToolTipText = "Show Soma and Axon";
                    this.toolStripSplitButtonSelectNetworkView.Image = Resources.CMOS_MEA_Control_network_soma_axon_24;
                }

                // This is the only place in the control that changes what the sensor array draws
                // for the network. The drop-down click leads here only if the owner calls this
                // method.
                this.SensorArray.SetNetworkView(mode);
            }
        }

        public class NetworkViewEventArgs : EventArgs
        {
            public NeuronLayout.enViewMode View { get; private set; }

            public NetworkViewEventArgs(NeuronLayout.enViewMode source)
            {
                this.View = source;
            }
        }

        private void OnToolStripSplitButtonNetworkViewDropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Parsed the same way as the footprint source; unknown item text throws.
            NeuronLayout.enViewMode mode = (NeuronLayout.enViewMode)Enum.Parse(typeof(NeuronLayout.enViewMode), e.ClickedItem.ToString());
            if (this.EvtNetworkView != null)
            {
                this.EvtNetworkView(new NetworkViewEventArgs(mode));
            }
        }

        /// <summary>
        /// Disposes the components container only when it exists and disposing is true, then lets
        /// the base class release the child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar and the horizontal split container. The threshold box spans 0.1 to
        /// 100 in steps of 0.1 and starts at 5.0, because the fourth element of each decimal array
        /// holds the scale in bits 16 to 23, and 65536 means one decimal place.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FootprintControl));
            this.toolStrip1 = new ToolStrip();
            this.toolStripButtonProcessFootprints = new ToolStripButton();
            this.toolStripSeparatorFootprint = new ToolStripSeparator();
            this.toolStripLabelNeuronFootprint = new ToolStripLabel();
            this.toolStripSplitButtonFootprintSource = new ToolStripSplitButton();
            this.toolStripLabelThreshold = new ToolStripLabel();
            this.toolStripNumericUpDownFootprintSpikeThreshold = new ToolStripNumericUpDown();
            this.toolStripLabelStdDev = new ToolStripLabel();
            this.toolStripSeparatorNetwork = new ToolStripSeparator();
            this.toolStripLabelNetworkView = new ToolStripLabel();
            this.toolStripSplitButtonSelectNetworkView = new ToolStripSplitButton();
            this.splitContainer1 = new SplitContainer();
            this.toolStrip1.SuspendLayout();
            ((ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.BackColor = SystemColors.Control;
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.toolStripButtonProcessFootprints,
            this.toolStripSeparatorFootprint,
            this.toolStripLabelNeuronFootprint,
            this.toolStripSplitButtonFootprintSource,
            this.toolStripLabelThreshold,
            this.toolStripNumericUpDownFootprintSpikeThreshold,
            this.toolStripLabelStdDev,
            this.toolStripSeparatorNetwork,
            this.toolStripLabelNetworkView,
            this.toolStripSplitButtonSelectNetworkView});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(662, 31);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // toolStripButtonProcessFootprints
            // 
            this.toolStripButtonProcessFootprints.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripButtonProcessFootprints.Image = Resources.CMOS_MEA_Control_process;
            this.toolStripButtonProcessFootprints.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripButtonProcessFootprints.ImageTransparentColor = Color.Magenta;
            this.toolStripButtonProcessFootprints.Name = "toolStripButtonProcessFootprints";
            this.toolStripButtonProcessFootprints.Size = new Size(28, 28);
            this.toolStripButtonProcessFootprints.Text = "Process Footprint";
            this.toolStripButtonProcessFootprints.Click += new System.EventHandler(this.OnToolStripButtonProcessFootprintsClick);
            // 
            // toolStripSeparatorFootprint
            // 
            this.toolStripSeparatorFootprint.Margin = new Padding(6, 0, 6, 0);
            this.toolStripSeparatorFootprint.Name = "toolStripSeparatorFootprint";
            this.toolStripSeparatorFootprint.Size = new Size(6, 31);
            // 
            // toolStripLabelNeuronFootprint
            // 
            this.toolStripLabelNeuronFootprint.Name = "toolStripLabelNeuronFootprint";
            this.toolStripLabelNeuronFootprint.Size = new Size(56, 28);
            this.toolStripLabelNeuronFootprint.Text = "Footprint";
            // 
            // toolStripSplitButtonFootprintSource
            // 
            this.toolStripSplitButtonFootprintSource.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripSplitButtonFootprintSource.Image = ((Image)(resources.GetObject("toolStripSplitButtonFootprintSource.Image")));
            this.toolStripSplitButtonFootprintSource.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripSplitButtonFootprintSource.ImageTransparentColor = Color.Magenta;
            this.toolStripSplitButtonFootprintSource.Name = "toolStripSplitButtonFootprintSource";
            this.toolStripSplitButtonFootprintSource.Size = new Size(32, 28);
            this.toolStripSplitButtonFootprintSource.Text = "Select Neuron Footprint Source Data";
            this.toolStripSplitButtonFootprintSource.ToolTipText = "Select Neuron Footprint Source Data";
            this.toolStripSplitButtonFootprintSource.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.OnToolStripSplitButtonFootprintSourceDropDownItemClicked);
            // 
            // toolStripLabelThreshold
            // 
            this.toolStripLabelThreshold.Name = "toolStripLabelThreshold";
            this.toolStripLabelThreshold.Size = new Size(91, 28);
            this.toolStripLabelThreshold.Text = "Spike Threshold";
            // 
            // toolStripNumericUpDownFootprintSpikeThreshold
            // 
            this.toolStripNumericUpDownFootprintSpikeThreshold.DecimalPlaces = 1;
            this.toolStripNumericUpDownFootprintSpikeThreshold.Increment = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.toolStripNumericUpDownFootprintSpikeThreshold.Margin = new Padding(5, 1, 0, 2);
            this.toolStripNumericUpDownFootprintSpikeThreshold.Maximum = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.toolStripNumericUpDownFootprintSpikeThreshold.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            65536});
            this.toolStripNumericUpDownFootprintSpikeThreshold.Name = "toolStripNumericUpDownFootprintSpikeThreshold";
            this.toolStripNumericUpDownFootprintSpikeThreshold.Size = new Size(50, 28);
            this.toolStripNumericUpDownFootprintSpikeThreshold.Text = "5,0";
            this.toolStripNumericUpDownFootprintSpikeThreshold.ToolTipText = "Signal StdDev Factor to define Spike Threshold";
            this.toolStripNumericUpDownFootprintSpikeThreshold.Value = new decimal(new int[] {
            50,
            0,
            0,
            65536});
            // 
            // toolStripLabelStdDev
            // 
            this.toolStripLabelStdDev.Name = "toolStripLabelStdDev";
            this.toolStripLabelStdDev.Size = new Size(44, 28);
            this.toolStripLabelStdDev.Text = "StdDev";
            this.toolStripLabelStdDev.TextImageRelation = TextImageRelation.TextBeforeImage;
            this.toolStripLabelStdDev.ToolTipText = "StdDev";
            // 
            // toolStripSeparatorNetwork
            // 
            this.toolStripSeparatorNetwork.Margin = new Padding(6, 0, 6, 0);
            this.toolStripSeparatorNetwork.Name = "toolStripSeparatorNetwork";
            this.toolStripSeparatorNetwork.Size = new Size(6, 31);
            // 
            // toolStripLabelNetworkView
            // 
            this.toolStripLabelNetworkView.Name = "toolStripLabelNetworkView";
            this.toolStripLabelNetworkView.Size = new Size(80, 28);
            this.toolStripLabelNetworkView.Text = "Network View";
            // 
            // toolStripSplitButtonSelectNetworkView
            // 
            this.toolStripSplitButtonSelectNetworkView.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.toolStripSplitButtonSelectNetworkView.Image = ((Image)(resources.GetObject("toolStripSplitButtonSelectNetworkView.Image")));
            this.toolStripSplitButtonSelectNetworkView.ImageScaling = ToolStripItemImageScaling.None;
            this.toolStripSplitButtonSelectNetworkView.ImageTransparentColor = Color.Magenta;
            this.toolStripSplitButtonSelectNetworkView.Name = "toolStripSplitButtonSelectNetworkView";
            this.toolStripSplitButtonSelectNetworkView.Size = new Size(32, 28);
            this.toolStripSplitButtonSelectNetworkView.Text = "Select Network View";
            this.toolStripSplitButtonSelectNetworkView.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.OnToolStripSplitButtonNetworkViewDropDownItemClicked);
            // 
            // splitContainer1
            // 
            this.splitContainer1.BorderStyle = BorderStyle.FixedSingle;
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 31);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Size = new Size(662, 369);
            this.splitContainer1.SplitterDistance = 246;
            this.splitContainer1.TabIndex = 1;
            // 
            // FootprintControl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "FootprintControl";
            this.Size = new Size(662, 400);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Delegates that let each public Set method pass itself to Invoke when it is called off
        /// the UI thread.
        /// </summary>
        private delegate void DelegateSetNetworkView(NeuronLayout.enViewMode mode);

        private delegate void DelegateSetSelectableFootprintSources(List<SettingsNetworkExplorer.enNeuronFootprintSource> types);

        private delegate void DelegateSetSelectableNetworkViews(List<NeuronLayout.enViewMode> types);

        private delegate void DelegateSetState(NetworkExplorerView.enState state);

        /// <summary>
        /// Used by SetToolStripFootprintSource despite its name.
        /// </summary>
        private delegate void DelegateSetThresholdType(SettingsNetworkExplorer.enNeuronFootprintSource type);

        private delegate void DelegateSetToolStripSpikeThreshold(decimal factor);
    }
}
