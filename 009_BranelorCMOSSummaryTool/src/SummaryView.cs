/*
 * A Windows Forms user control that shows an analysis summary: an instrument flow tree, a
 * spike-count activity chart with a movable region-of-interest interval, an event raster chart and
 * a sensor array map. The owning code pushes states and data in through setters, most of which
 * re-invoke themselves on the UI thread when called from another thread. The control reports user
 * actions back through its Evt events, mostly gated by the notify field. Tree clicks enable or
 * disable instruments, cycle the Network Explorer between its two spike sources, and then publish
 * the resulting selection. The activity interval is either dragged or stepped manually, or centred
 * with a pre/post window on the sorted time stamps of the event markers selected in the raster
 * chart, and the control reports these moves as region-of-interest changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Branelor.AnalysisTree;
using Branelor.CMOS.Base;
using Branelor.CMOS.GuiTools;
using Branelor.CMOS.SummaryTool.Properties;
using Branelor.DataStream;
using Branelor.FormsTools;
using Branelor.TChart.FastLine;
using static Branelor.CMOS.SummaryTool.SummaryTool;
using Svg;

namespace Branelor.CMOS.SummaryTool
{
    /// <summary>
    /// The view of the SummaryTool control showing the analysis summary of raw data files.
    /// </summary>
    public partial class SummaryView : UserControl, ICMosToolView
    {
        /// <summary>
        /// The control states.
        /// </summary>
        public enum enState
        {
            /// <summary>
            /// The control is idle.
            /// </summary>
            Idle,

            /// <summary>
            /// The control is in create summary state.
            /// </summary>
            CreateSummary,

            /// <summary>
            /// The control is in process segment state.
            /// </summary>
            ProcessSegment,

            /// <summary>
            /// The control is in process file state.
            /// </summary>
            ProcessFile,

            /// <summary>
            /// The control is disabled.
            /// </summary>
            Disabled
        };

        /// <summary>
        /// The commands.
        /// </summary>
        internal enum enCommand
        {
            /// <summary>
            /// Start summary creation.
            /// </summary>
            StartCreateSummary,

            /// <summary>
            /// Stop processing.
            /// </summary>
            Stop,

            /// <summary>
            /// Open settings dialog.
            /// </summary>
            Settings
        };

        /// <summary>
        /// The exploration modes.
        /// </summary>
        private enum enExploreMode
        {
            /// <summary>
            /// Manual exploration through interval.
            /// </summary>
            Manual,

            /// <summary>
            /// Event based exploration.
            /// </summary>
            EventBased
        };

        /// <summary>
        /// The Network Explorer Node States.
        /// </summary>
        public enum enNetworkExplorerState
        {
            /// <summary>
            /// Network Explorer is disabled.
            /// </summary>
            Disabled,

            /// <summary>
            /// Network Explorer is connected to the Sorter.
            /// </summary>
            ConnectedToSorter,

            /// <summary>
            /// Network Explorer is connected to the Spike Explorer.
            /// </summary>
            ConnectedToSpikeExplorer
        }

        /// <summary>
        /// Selects how the activity interval is driven. SetExploreMode returns early when asked for
        /// the mode already stored here, so the constructor seeds it with the opposite value to
        /// force a first full setup.
        /// </summary>
        private enExploreMode currentExploreMode;
        /// <summary>
        /// Start of the manual window in signal time units (microseconds, per the activity chart's
        /// SignalTimeUnit). It is kept while event mode is active, so switching back to Manual
        /// restores the same window.
        /// </summary>
        private double manualIntervalFrom = 0;

        /// <summary>
        /// End of the manual window. The default of 500000 gives an initial window of 0 to 0.5
        /// seconds, and InitializeActivityDisplay uses it to create the interval.
        /// </summary>
        private double manualIntervalTo = 500000;
        /// <summary>
        /// Event-based window bounds. The value -1 marks "no event selected";
        /// SetActivityIntervalToEvent writes it whenever the index is outside eventTimeStamps.
        /// </summary>
        private double eventBasedIntervalFrom = -1;
        private double eventBasedIntervalTo = -1;
        /// <summary>
        /// Event data last passed to SetEventMarkers. SetActivityViewEvents walks it to rebuild
        /// activity markers, and it stays null until the first call.
        /// </summary>
        private DataBufferEvent<uint> eventStreams;
        /// <summary>
        /// Maps each display marker ID (also the raster trace ID) to its stream ID, event ID and
        /// display styling. It is rebuilt by SetEventMarkers and looked up on every selection
        /// change.
        /// </summary>
        private Dictionary<int, EventMarkerInfo> eventMarkerInfos = new Dictionary<int, EventMarkerInfo>();
        /// <summary>
        /// Distinct time stamps of the currently selected events, sorted ascending by
        /// SetActivityViewEvents. Event-based stepping indexes into this list.
        /// </summary>
        private List<long> eventTimeStamps = new List<long>();
        /// <summary>
        /// Position in eventTimeStamps of the event shown in event mode, or -1 when there is none.
        /// Next and previous wrap around at the list ends.
        /// </summary>
        private int currentEventTimeStampIndex = -1;
        /// <summary>
        /// Starts as Disabled, so the control ignores commands until SetState is called.
        /// EnableStartStopProcessButton and the Create Summary click read it to decide whether the
        /// button means start or stop.
        /// </summary>
        private enState state = enState.Disabled;
        /// <summary>
        /// Processing mode set by SetMode. SetState(Idle) reads it, so SetMode has to be called
        /// first for the Idle enabling to reflect the new mode.
        /// </summary>
        private enProcessingMode mode;
        /// <summary>
        /// One tree node per enTool value, keyed by tool. Every state and connection setter
        /// resolves its nodes through this map rather than through the tree.
        /// </summary>
        private Dictionary<enTool, AnalysisNode> instrumentNodes;
        /// <summary>
        /// Tools that SetInstrumentStates last reported as Finished. When a user re-enables a node,
        /// it returns to Finished instead of Idle if its tool is listed here.
        /// </summary>
        private List<enTool> completedInstruments;
        /// <summary>
        /// Starts at the first enum value, Disabled. It is advanced by clicks through
        /// GetNextStaToolState or set from outside through SetNetworkExplorerState.
        /// </summary>
        private enNetworkExplorerState networkExplorerState;
        /// <summary>
        /// Only lets the Create Summary button be enabled when true; set through
        /// SetRawDataAvailable.
        /// </summary>
        private bool isRawDataAvailable = false;
        /// <summary>
        /// Master switch for outgoing events. ClearEventMarkers sets it false for a moment so that
        /// its internal mode switch raises no region-of-interest event.
        /// </summary>
        private bool notify = true;
        /// <summary>
        /// ID of the single spike-count trace in the activity chart. SetActivityViewSpikes writes
        /// its data to this ID.
        /// </summary>
        private const int overallActivityTraceID = 1;
        /// <summary>
        /// Longest interval the activity chart allows, in signal time units. 3,000,000 microseconds
        /// equals the 3000 ms cap that the pre/post spinners keep on their sum.
        /// </summary>
        private const long maximumLoadDuration = 3000000;
        private const int overallActivityIntervalID = 0; //DON'T CHANGE!

        /// <summary>
        /// Notifies, that the user has pressed a command button.
        /// </summary>
        internal event Action<ControlEventArgs> EvtControl;

        /// <summary>
        /// Payload of EvtControl, carrying the toolbar command the user chose: start, stop or
        /// settings.
        /// </summary>
        internal class ControlEventArgs : EventArgs
        {
            /// <summary>
            /// The recording command.
            /// </summary>
            public enCommand Command { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="ControlEventArgs"/> class.
            /// </summary>
            /// <param name="command">The command.</param>
            public ControlEventArgs(enCommand command)
            {
                Command = command;
            }
        }

        /// <summary>
        /// Notifies from ToolTree changes.
        /// </summary>
        internal event Action<ToolTreeSelectionChangedEventArgs> EvtToolTreeSelectionChanged;

        /// <summary>
        /// Payload of EvtToolTreeSelectionChanged, holding one enabled flag per tool derived from
        /// the tree's node states.
        /// </summary>
        internal class ToolTreeSelectionChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Read-only view over the dictionary built by the click handler. Tools whose node was
            /// Busy or BusyBack have no entry.
            /// </summary>
            public ReadOnlyDictionary<enTool, bool> InstrumentStates { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="ToolTreeSelectionChangedEventArgs" /> class.
            /// </summary>
            /// <param name="instrumentStates">The selection state of each instrument.</param>
            public ToolTreeSelectionChangedEventArgs(Dictionary<enTool, bool> instrumentStates)
            {
                // The wrapper is a view of the passed dictionary, not a copy. The handler builds a
                // new dictionary for each event, so no other code holds it.
                InstrumentStates = new ReadOnlyDictionary<enTool, bool>(instrumentStates);
            }
        }

        /// <summary>
        /// Notifies connection changes.
        /// </summary>
        internal event Action<ToolTreeConnectionEventArgs> EvtToolTreeConnectionChanged;

        /// <summary>
        /// Payload of EvtToolTreeConnectionChanged. It reports that an edge between two tools was
        /// switched on or off, and is used for the Network Explorer's links to the two spike
        /// instruments.
        /// </summary>
        internal class ToolTreeConnectionEventArgs : EventArgs
        {
            /// <summary>
            /// The wire source.
            /// </summary>
            public enTool Source { get; private set; }

            /// <summary>
            /// The wire drain.
            /// </summary>
            public enTool Sink { get; private set; }

            /// <summary>
            /// Whether connected or not.
            /// </summary>
            public bool Connected { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="ToolTreeConnectionEventArgs"/> class.
            /// </summary>
            /// <param name="source">The source.</param>
            /// <param name="sink">The sink.</param>
            /// <param name="connected">if set to <c>true</c> connected.</param>
            public ToolTreeConnectionEventArgs(enTool source, enTool sink, bool connected)
            {
                Source = source;
                Sink = sink;
                Connected = connected;
            }
        }

        /// <summary>
        /// Notifies from activity display changes of the range of interest.
        /// </summary>
        /// <param name="tsFrom">Indicates the begin of the region of interest.</param>
        /// <param name="tsTo">Indicates the end of the region of interest.</param>		
        internal event Action<RoiChangedEventArgs> EvtActivityDisplayRoiChanged;

        /// <summary>
        /// Payload of EvtActivityDisplayRoiChanged, carrying the bounds of the activity window in
        /// signal time units.
        /// </summary>
        internal class RoiChangedEventArgs : EventArgs
        {
            /// <summary>
            /// In event mode, From can be negative when the pre interval reaches before time zero,
            /// for example an event at 2,000 with a 5 ms pre interval gives -3,000.
            /// </summary>
            public double From { get; private set; }
            public double To { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="RoiChangedEventArgs"/> class.
            /// </summary>
            /// <param name="tsFrom">The ts from.</param>
            /// <param name="tsTo">The ts to.</param>
            public RoiChangedEventArgs(double tsFrom, double tsTo)
            {
                From = tsFrom;
                To = tsTo;
            }
        }

        /// <summary>
        /// Notifies sensor array color map min and max changes.
        /// </summary>
        /// <param name="min">The minimum value of the colormap.</param>
        /// <param name="max">The maximum value of the colormap.</param>
        internal event Action<SensorArrayView.RangeEventArgs> EvtSensorArrayColorMapMinMax;

        /// <summary>
        /// Notifies from User Event selection.
        /// </summary>
        internal event Action<EventSelectionChangedEventArgs> EvtEventSelectionChanged;

        /// <summary>
        /// Payload of EvtEventSelectionChanged, mapping each selected marker ID to its marker info.
        /// </summary>
        internal class EventSelectionChangedEventArgs : EventArgs
        {
            public ReadOnlyDictionary<int, EventMarkerInfo> EventSelection { get; private set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="EventSelectionChangedEventArgs"/> class.
            /// </summary>
            /// <param name="eventSelection">The current event selection. Keys: marker IDs, Value: marker event labels</param>
            public EventSelectionChangedEventArgs(Dictionary<int, EventMarkerInfo> eventSelection)
            {
                // The dictionary is built fresh in OnEventSelectionChanged and wrapped without
                // copying.
                EventSelection = new ReadOnlyDictionary<int, EventMarkerInfo>(eventSelection);
            }
        }

        /// <summary>
        /// Gets or sets the instrument tree.
        /// </summary>
        internal AnalysisTree.AnalysisTree InstrumentTree { get; set; }

        /// <summary>
        /// Gets or sets the overall activity.
        /// </summary>
        internal FastLine OverallActivity { get; set; }

        /// <summary>
        /// Gets or sets the overall events.
        /// </summary>
        internal FastLine OverallEvents { get; set; }

        /// <summary>
        /// Gets or sets the sensor array.
        /// </summary>
        internal SensorArrayView SensorArray { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SummaryView" /> class.
        /// </summary>
        public SummaryView()
        {
            // Must run first, because the lines below add subviews into the split containers and
            // tab pages that it creates.
            InitializeComponent();

            // Creates a node for every enTool value, with the enum value as node ID. Click
            // handling later compares node IDs with enTool values cast to int.
            instrumentNodes = new Dictionary<enTool, AnalysisNode>();
            foreach (enTool tool in Enum.GetValues(typeof(enTool)))
            {
                instrumentNodes.Add(tool, new AnalysisNode((int)tool));
            }

            // Filled by SetInstrumentStates. Until then, no re-enabled node comes back as
            // Finished.
            completedInstruments = new List<enTool>();

            //initialize subviews
            InitializeInstrumentTree();
            // InitializeInstrumentTree needs instrumentNodes from above. The activity display must
            // exist before SetExploreMode below, because that method moves its interval.
            InitializeEventDisplay();
            InitializeActivityDisplay();
            InitializeSensorArray();

            //add the subviews to the splitoholics
            splitContainerBack.Panel1.Padding = new Padding(10,10,10,10);
			// The tree fills the upper panel of the outer split container, inside the 10-pixel
			// padding set just above.
			splitContainerBack.Panel1.Controls.Add(InstrumentTree);
            // Re-adding the tool strip after the chart changes its place in the Controls
            // collection, which WinForms uses to order docking. The Fill-docked chart then takes
            // only the space left by the Bottom-docked strip.
            tabPageActivityDisplay.Controls.Remove(toolStripActivity);
            tabPageActivityDisplay.Controls.Add(OverallActivity);
            tabPageActivityDisplay.Controls.Add(toolStripActivity);
            tabPageEventDisplay.Controls.Add(OverallEvents);
            // The sensor array goes to the lower panel of the inner split container, under the tab
            // control.
            splitContainerFront.Panel2.Controls.Add(SensorArray);

            //init controls states/errors
            toolStripButtonNavigateEvents.Enabled = false;

            // Seeded with the opposite mode so the guard at the start of SetExploreMode lets the
            // Manual call below run. That call enables, shows and positions the interval and sets
            // the button check marks.
            currentExploreMode = enExploreMode.EventBased;
            // Manual mode also calls LaunchEvtRoiChanged here, so an EvtActivityDisplayRoiChanged
            // subscriber attached this early would get the 0 to 500000 window.
            SetExploreMode(enExploreMode.Manual);

            //Update toolstrip interval label to default values
            OnToolStripNumericUpDownIntervalValueChanged(this, new EventArgs());
        }

        /// <summary>
        /// Initializes the instrument tree.
        /// </summary>
        private void InitializeInstrumentTree()
        {
            // Builds the flow tree from the nodes pre-created in the constructor. The tree's Root
            // is assigned only after all nodes and edges are set up.
            InstrumentTree = new AnalysisTree.AnalysisTree();
            InstrumentTree.Dock = DockStyle.Fill;

            // Palette shared by node and edge states. The same blue is reused for the activity
            // interval outline in InitializeActivityDisplay.
            Color activeColor = Color.FromArgb(0, 111, 180);
            Color colorProgressBack = Color.FromArgb(106,174,217);
            Color colorProgress = activeColor;
            Color disabledColor = Color.FromArgb(100,100,100);
            Color edgeColor = activeColor;

            //set up tool tree layout
            InstrumentTree.Settings.EdgeWidth = 0.5;
            // Layout values are in tree units. RelativePosition below places nodes on a column and
            // row grid, with column as X and row as Y.
            InstrumentTree.Settings.NodeHeight = 0.75;
            InstrumentTree.Settings.NodeAspectRatio = 1;
            InstrumentTree.Settings.NodeSettings[NodeSettings.enState.Idle].Color = activeColor;
            InstrumentTree.Settings.NodeSettings[NodeSettings.enState.Disabled].Color = disabledColor;
            InstrumentTree.Settings.NodeSettings[NodeSettings.enState.BusyBack].Color = colorProgress;
            // Busy nodes get the lighter blue and BusyBack the full blue, the opposite of what the
            // variable names suggest. Busy edges use the lighter blue too.
            InstrumentTree.Settings.NodeSettings[NodeSettings.enState.Busy].Color = colorProgressBack;
            InstrumentTree.Settings.NodeSettings[NodeSettings.enState.Finished].Color = edgeColor;
            // Active edges are static with one arrow, and disabled edges have no arrows. Busy
            // edges animate four arrows to show data in flight.
            InstrumentTree.Settings.EdgeSettings[EdgeSettings.enState.Active].Animate = false;
            InstrumentTree.Settings.EdgeSettings[EdgeSettings.enState.Active].ArrowCount = 1;
            InstrumentTree.Settings.EdgeSettings[EdgeSettings.enState.Active].ArrowWidth = 0.007;
            InstrumentTree.Settings.EdgeSettings[EdgeSettings.enState.Active].Color = activeColor;
            InstrumentTree.Settings.EdgeSettings[EdgeSettings.enState.Disabled].Animate = false;
            InstrumentTree.Settings.EdgeSettings[EdgeSettings.enState.Disabled].ArrowCount = 0;
            InstrumentTree.Settings.EdgeSettings[EdgeSettings.enState.Disabled].ArrowWidth = 0.007;
            InstrumentTree.Settings.EdgeSettings[EdgeSettings.enState.Disabled].Color = disabledColor;
            InstrumentTree.Settings.EdgeSettings[EdgeSettings.enState.Busy].Animate = true;
            InstrumentTree.Settings.EdgeSettings[EdgeSettings.enState.Busy].ArrowCount = 4;
            InstrumentTree.Settings.EdgeSettings[EdgeSettings.enState.Busy].ArrowWidth = 0.007;
            InstrumentTree.Settings.EdgeSettings[EdgeSettings.enState.Busy].Color = colorProgressBack;


            // The DataSource node is the tree's root. The click handler ignores it by requiring an
            // ID above zero.
            AnalysisNode root = instrumentNodes[enTool.DataSource];
            {
                root.NodeState = NodeSettings.enState.Idle;
                root.Title = "Raw Data";
                root.ToolTipText = "Raw Data Explorer";
                root.RelativePosition = new Point(0, 2);
                // Each state gets its own SvgDocument opened from the resource bytes. Only the
                // Disabled image uses the separate _dis resource.
                root.Images[NodeSettings.enState.Idle] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_RAW));
                root.Images[NodeSettings.enState.Busy] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_RAW));
                root.Images[NodeSettings.enState.BusyBack] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_RAW));
                root.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_RAW_dis));
                root.Images[NodeSettings.enState.Finished] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_RAW));
            }

            // Filter sits in column 1, directly after the raw data, and is the only parent of the
            // three analysis instruments added below.
            AnalysisNode filter = instrumentNodes[enTool.Filter];
            {
                filter.NodeState = NodeSettings.enState.Idle;
                filter.Title = "Filter";
                filter.ToolTipText = "Filter";
                filter.RelativePosition = new Point(1, 2);
                filter.Images[NodeSettings.enState.Idle] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Filter));
                filter.Images[NodeSettings.enState.Busy] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Filter));
                filter.Images[NodeSettings.enState.BusyBack] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Filter));
                filter.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Filter_dis));
                filter.Images[NodeSettings.enState.Finished] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.Multiwell_Analyzer_Flowchart_Filter));
                // A non-blocking node is disabled alone when clicked. Because of it, its children
                // can still be re-enabled, since the parent check in the click handler accepts any
                // non-blocking parent.
                filter.Blocking = false;
                root.Children.Add(filter);
            }
            
            //Raw Data Explorer
            AnalysisNode displayNode = instrumentNodes[enTool.RawDataExplorer];
            {
                displayNode.NodeState = NodeSettings.enState.Idle;
                displayNode.Title = "Display";
                displayNode.ToolTipText = "Raw Data Explorer";
                // Column 2 holds the three instruments, stacked at rows 4, 3 and 1. The network
                // node sits in column 3.
                displayNode.RelativePosition = new Point(2, 4);
                displayNode.Images[NodeSettings.enState.Idle] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_explore));
                displayNode.Images[NodeSettings.enState.Busy] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_explore));
                displayNode.Images[NodeSettings.enState.BusyBack] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_explore));
                displayNode.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_explore_dis));
                displayNode.Images[NodeSettings.enState.Finished] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_explore));
                displayNode.Blocking = true;
                // Blocking means that disabling this node also runs the traversal in the click
                // handler.
                filter.Children.Add(displayNode);
            }

            //Spike Explorer
            AnalysisNode spikeDisplayNode = instrumentNodes[enTool.SpikeExplorer];
            {
                spikeDisplayNode.NodeState = NodeSettings.enState.Idle;
                spikeDisplayNode.Title = "Spike";
                spikeDisplayNode.ToolTipText = "Spike Explorer";
                spikeDisplayNode.RelativePosition = new Point(2, 3);
                spikeDisplayNode.Images[NodeSettings.enState.Idle] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_spike_detector));
                spikeDisplayNode.Images[NodeSettings.enState.Busy] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_spike_detector));
                spikeDisplayNode.Images[NodeSettings.enState.BusyBack] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_spike_detector));
                spikeDisplayNode.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_spike_detector_dis));
                spikeDisplayNode.Images[NodeSettings.enState.Finished] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_spike_detector_finished));
                // Unlike the display node, the spike instruments have a distinct Finished image,
                // so completed results are visible in the tree.
                spikeDisplayNode.Blocking = true;
                filter.Children.Add(spikeDisplayNode);
            }

            //Spike Sorter
            AnalysisNode spikeSortNode = instrumentNodes[enTool.SpikeSorter];
            {
                spikeSortNode.NodeState = NodeSettings.enState.Idle;
                spikeSortNode.Title = "Sort";
                spikeSortNode.ToolTipText = "Spike Sorter";
                spikeSortNode.RelativePosition = new Point(2, 1);
                spikeSortNode.Images[NodeSettings.enState.Idle] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_spike_sorter));
                spikeSortNode.Images[NodeSettings.enState.Busy] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_spike_sorter));
                spikeSortNode.Images[NodeSettings.enState.BusyBack] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_spike_sorter));
                spikeSortNode.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_spike_sorter_dis));
                spikeSortNode.Images[NodeSettings.enState.Finished] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_spike_sorter_finished));
                spikeSortNode.Blocking = true;
                // The sorter is a child of Filter like the spike explorer, giving the Network
                // Explorer two possible upstream sources.
                filter.Children.Add(spikeSortNode);
            }

            //Network Explorer
            AnalysisNode networkNode = instrumentNodes[enTool.NetworkExplorer];
            {
                // The Network Explorer starts Idle in the tree even though networkExplorerState
                // starts Disabled. Its edges are hidden below until
                // UpdateNetworkExplorerConnection runs.
                networkNode.NodeState = NodeSettings.enState.Idle;
                networkNode.Title = "Network";
                networkNode.ToolTipText = "Network Explorer";
                networkNode.RelativePosition = new Point(3, 2);
                networkNode.Images[NodeSettings.enState.Idle] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_network));
                networkNode.Images[NodeSettings.enState.Busy] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_network));
                networkNode.Images[NodeSettings.enState.BusyBack] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_network));
                networkNode.Images[NodeSettings.enState.Disabled] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_network_dis));
                networkNode.Images[NodeSettings.enState.Finished] = SvgDocument.Open<SvgDocument>(new MemoryStream(Resources.CMOS_MEA_Control_network_finished));
                networkNode.Blocking = true;
                // The node has two parents, so the select check in the click handler looks at
                // both.
                spikeSortNode.Children.Add(networkNode);
                spikeDisplayNode.Children.Add(networkNode);

                // Both incoming edges start invisible and fixed, so external edge updates do not
                // reveal them. UpdateNetworkExplorerConnection unfixes and activates the one that
                // is connected.
                AnalysisEdge networkEdgeToDisplay = spikeDisplayNode.GetEdgeTo(networkNode);
                networkEdgeToDisplay.FixedState = true;
                networkEdgeToDisplay.State = EdgeSettings.enState.Invisible;

                AnalysisEdge networkEdgeToSorter = spikeSortNode.GetEdgeTo(networkNode);
                networkEdgeToSorter.FixedState = true;
                networkEdgeToSorter.State = EdgeSettings.enState.Invisible;
            }

            //Finalize Layout
            InstrumentTree.Root = root;
			// Subscribed last, after Root is assigned, so clicks only arrive once the tree is
			// complete.
			InstrumentTree.EvtNodeClicked += OnInstrumentTreeEvtNodeClicked;
        }

        /// <summary>
        /// Handles clicks in the instrument tree. (Node and Connections)
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="AnalysisTree.AnalysisTree.NodeClickedEventArgs"/> instance containing the event data.</param>
        private void OnInstrumentTreeEvtNodeClicked(object sender, AnalysisTree.AnalysisTree.NodeClickedEventArgs e)
        {
            // Only left clicks change the selection. Other buttons are ignored, and no event is
            // raised for them.
            if (e.Button == MouseButtons.Left)
            {
                //Exclude root node
                if (e.Node.ID > 0 && e.Node.NodeState != NodeSettings.enState.Busy)
                {
                    //Net Explorer special state handling
                    if (e.Node.ID == (int) enTool.NetworkExplorer)
                    {
                        // The Network Explorer does not use the normal enable and disable toggle.
                        // Each click advances it to the next connection state instead.
                        HandleNetworkExplorerClick();
                    }
                    //Deselect instrument
                    else if (e.Node.NodeState == NodeSettings.enState.Idle ||
                             e.Node.NodeState == NodeSettings.enState.Finished)
                    {
                        // Blocking nodes disable through a traversal, so a dependent Network
                        // Explorer can follow. The non-blocking Filter is disabled alone.
                        if (e.Node.Blocking)
                        {
                            // In the lambda, the clicked node matches by ID and is disabled. For
                            // other nodes, only the Network Explorer is touched, and only if the
                            // clicked node is the spike instrument it is connected to.
                            e.Node.Traverse(n =>
                                            {
                                                if (n.ID == e.Node.ID)
                                                {
                                                    n.NodeState = NodeSettings.enState.Disabled;
                                                }
                                                else
                                                {
                                                    //Do not re-enable NetworkExplorerNode, if a needed analysis result for it's state is not
                                                    //available (i.e. sort result, display result), cause it can scan these results only
                                                    //if these instruments are not disabled
                                                    if (n.ID == (int)enTool.NetworkExplorer && IsStaConnectedToNode(e.Node.ID))
                                                    {
                                                        n.NodeState = NodeSettings.enState.Disabled;
                                                    }
                                                }
                                            }, false, true);
                        }
                        else
                        {
                            // Filter is the only non-blocking node set up in
                            // InitializeInstrumentTree, so this branch disables it without
                            // touching the nodes below it.
                            e.Node.NodeState = NodeSettings.enState.Disabled;
                        }                        
                    }
                        //Select instrument
                    else if (e.Node.NodeState == NodeSettings.enState.Disabled)
                    {
                        // A disabled node can be re-enabled only if at least one parent is
                        // non-blocking, Idle or Finished. For example, Spike can come back because
                        // Filter is non-blocking, even while Filter itself is disabled.
                        if (e.Node.Parents.Any(x => !x.Blocking
                                                    || x.NodeState == NodeSettings.enState.Idle
                                                    || x.NodeState == NodeSettings.enState.Finished))
                        {
                            // Looks up completedInstruments so that a node whose results already
                            // exist goes back to Finished rather than Idle.
                            bool nodeIsFinished = false;
                            foreach (var finishedInstrument in completedInstruments)
                            {
                                if (e.Node.ID == (int)finishedInstrument)
                                {
                                    nodeIsFinished = true;
                                    break;
                                }
                            }

                            if(nodeIsFinished)
                            {
                                 e.Node.NodeState = NodeSettings.enState.Finished;
                            }
                            else
                            {
                                e.Node.NodeState = NodeSettings.enState.Idle;
                            }

                            // Re-enabling a blocking node also restores its traversed nodes. Each
                            // gets Finished or Idle from completedInstruments, in the same way as
                            // the clicked node.
                            if (e.Node.Blocking)
                            {
                                // The early return keeps the Network Explorer unchanged unless the
                                // clicked node is the spike instrument it is connected to, per
                                // IsStaConnectedToNode.
                                e.Node.Traverse(n =>
                                                    {
                                                        //Altough the NetworkExplorer Node is a child of both Spike Instruments, it's state
                                                        //may only be affected by the connected spike instrument and not by any other 
                                                        //blocking ancestor
                                                        if(n.ID == (int)enTool.NetworkExplorer && !IsStaConnectedToNode(e.Node.ID))
                                                        {
                                                            return;
                                                        }

                                                        // Matches by ID, because traversed nodes are only
                                                        // known as tree nodes and not by enTool.
                                                        bool isFinished = completedInstruments.Any(x=>(int)x == n.ID);

                                                        n.NodeState = (isFinished) ? NodeSettings.enState.Finished : NodeSettings.enState.Idle;
                                                    }, false, true);
                            }
                        }
                    }

                    //This is the only ouput of this control which should cause an action in the MainControl
                    Action<ToolTreeSelectionChangedEventArgs> action = EvtToolTreeSelectionChanged;
                    // Raised after every left click on a non-root, non-busy node, including
                    // Network Explorer clicks and clicks on nodes whose state did not change.
                    if (notify && action != null)
                    {
                        // Built from the current node state of every tool, including the root.
                        // Disabled maps to false, and Idle or Finished map to true.
                        var instrumentStates = new Dictionary<enTool, bool>();
                        foreach (var keyValuePair in instrumentNodes)
                        {
                            // Nodes in Busy or BusyBack fall through the switch, so those tools
                            // are left out of the dictionary rather than reported as false.
                            switch(keyValuePair.Value.NodeState)
                            {
                                case NodeSettings.enState.Disabled:
                                    instrumentStates.Add(keyValuePair.Key, false);
                                    break;

                                case NodeSettings.enState.Finished:
                                case NodeSettings.enState.Idle:
                                    instrumentStates.Add(keyValuePair.Key, true);
                                    break;
                            }
                        }

                        // The MainControl comment above marks this event as the one meant to
                        // trigger processing changes.
                        action(new ToolTreeSelectionChangedEventArgs(instrumentStates));
                    }
                }
            }
        }

        /// <summary>
        /// Handles instrument tree clicks on the network explorer node.
        /// </summary>
        private void HandleNetworkExplorerClick()
        {
            // The cycle is Disabled, then ConnectedToSpikeExplorer, then ConnectedToSorter, then
            // back to Disabled. Passing true reports the new connection through
            // EvtToolTreeConnectionChanged.
            networkExplorerState = GetNextStaToolState();
            UpdateNetworkExplorerConnection(true);
        }

        /// <summary>
        /// Used to update the STA Tool state from outside the control (i.e. from MainControl)
        /// </summary>
        /// <param name="networkState"></param>
        public void SetNetworkExplorerState(enNetworkExplorerState networkState)
        {
            // The new state is applied to edges and node without raising connection events, so a
            // state pushed from outside does not echo back to its sender.
            networkExplorerState = networkState;
            UpdateNetworkExplorerConnection(false);
        }

        /// <summary>
        /// Updates, Network Explorer UI State
        /// </summary>
        /// <param name="notify">Notify about state change</param>
        private void UpdateNetworkExplorerConnection(bool notify)
        {
            // Both edges are looked up on each call. Each case below shows at most one and hides
            // the other as a fixed invisible edge.
            AnalysisEdge edgeFromSorter = InstrumentTree.GetEdge(instrumentNodes[enTool.SpikeSorter],
                instrumentNodes[enTool.NetworkExplorer]);
            AnalysisEdge edgeFromDisplay = InstrumentTree.GetEdge(instrumentNodes[enTool.SpikeExplorer],
                instrumentNodes[enTool.NetworkExplorer]);

            // The notify parameter shadows the notify field, so these connection events depend
            // only on the caller's argument.
            switch (networkExplorerState)
            {
                case enNetworkExplorerState.Disabled:
                    edgeFromSorter.FixedState = true;
                    edgeFromSorter.State = EdgeSettings.enState.Invisible;

                    edgeFromDisplay.FixedState = true;
                    edgeFromDisplay.State = EdgeSettings.enState.Invisible;

                    // Disabling sends two disconnect events, one per spike instrument, because the
                    // previous source is not tracked here.
                    instrumentNodes[enTool.NetworkExplorer].NodeState = NodeSettings.enState.Disabled;                    

                    if (notify)
                    {
                        var action = EvtToolTreeConnectionChanged;
                        if (action != null)
                        {
                            action(new ToolTreeConnectionEventArgs(enTool.SpikeExplorer, enTool.NetworkExplorer, false));
                            action(new ToolTreeConnectionEventArgs(enTool.SpikeSorter, enTool.NetworkExplorer, false));
                        }
                    }

                    break;

                case enNetworkExplorerState.ConnectedToSorter:
                    edgeFromSorter.FixedState = false;
                    edgeFromSorter.State = EdgeSettings.enState.Active;

                    edgeFromDisplay.FixedState = true;
                    edgeFromDisplay.State = EdgeSettings.enState.Invisible;

                    // The network node copies the sorter's current state, for example Finished
                    // when the sorter has finished. The network node's state thus follows its
                    // source.
                    instrumentNodes[enTool.NetworkExplorer].NodeState = instrumentNodes[enTool.SpikeSorter].NodeState;

                    if (notify)
                    {
                        var action = EvtToolTreeConnectionChanged;
                        if (action != null) action(new ToolTreeConnectionEventArgs(enTool.SpikeSorter, enTool.NetworkExplorer, true));
                    }

                    break;

                case enNetworkExplorerState.ConnectedToSpikeExplorer:
                    edgeFromSorter.FixedState = true;
                    edgeFromSorter.State = EdgeSettings.enState.Invisible;

                    edgeFromDisplay.FixedState = false;
                    edgeFromDisplay.State = EdgeSettings.enState.Active;
                    
                    instrumentNodes[enTool.NetworkExplorer].NodeState = instrumentNodes[enTool.SpikeExplorer].NodeState;

                    if (notify)
                    {
                        var action = EvtToolTreeConnectionChanged;
                        if (action != null) action(new ToolTreeConnectionEventArgs(enTool.SpikeExplorer, enTool.NetworkExplorer, true));
                    }

                    break;

                default:
                    // Reached only for a value outside the three enum members, for example one
                    // cast from an int.
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Determines whether a given node id is connected to the Network Explorer.
        /// </summary>
        /// <param name="nodeID">The node ID.</param>
        /// <returns>
        ///   <c>true</c> if a the given node ID connected; otherwise, <c>false</c>.
        /// </returns>
        private bool IsStaConnectedToNode(int nodeID)
        {
            // Used by the click handler to decide whether enabling or disabling a spike instrument
            // also carries over to the Network Explorer.
            if (nodeID == (int) enTool.SpikeExplorer)
            {
                return (networkExplorerState == enNetworkExplorerState.ConnectedToSpikeExplorer);
            }

            if (nodeID == (int) enTool.SpikeSorter)
            {
                return (networkExplorerState == enNetworkExplorerState.ConnectedToSorter);
            }

            // Any other node, such as Filter or Display, never counts as connected.
            return false;
        }

        /// <summary>
        /// Switches the Network Explorer STA tool state.
        /// </summary>
        /// <returns></returns>
        private enNetworkExplorerState GetNextStaToolState()
        {
            // Clicking three times returns to the starting state.
            switch (networkExplorerState)
            {
                case enNetworkExplorerState.Disabled:
                    return enNetworkExplorerState.ConnectedToSpikeExplorer;

                case enNetworkExplorerState.ConnectedToSorter:
                    return enNetworkExplorerState.Disabled;

                case enNetworkExplorerState.ConnectedToSpikeExplorer:
                    return enNetworkExplorerState.ConnectedToSorter;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Sets the instrument states.
        /// </summary>
        /// <param name="instrumentStates">The instrument states.</param>
        internal void SetInstrumentStates(Dictionary<enTool, enInstrumentStates> instrumentStates)
        {
            // Called from worker threads. It re-enters itself on the UI thread through Invoke and
            // waits for it to finish, then returns.
            if (InvokeRequired) { Invoke(new DelegateSetInstrumentStates(SetInstrumentStates), new object[] { instrumentStates }); return; }

            // The completed list is rebuilt only from this call's Finished entries. A tool missing
            // from the argument loses its completed status while its node keeps its old state.
            completedInstruments.Clear();

            foreach (var keyValuePair in instrumentStates)
            {
                // Entries whose tool has no node in the map are skipped rather than failing.
                if (!instrumentNodes.ContainsKey(keyValuePair.Key)){ continue;}

                enInstrumentStates instrumentState = keyValuePair.Value;
                switch (instrumentState)
                {
                    case enInstrumentStates.Idle:
                        instrumentNodes[keyValuePair.Key].NodeState = NodeSettings.enState.Idle;
                        instrumentNodes[keyValuePair.Key].ShowsProgress = false;
                        break;
                    case enInstrumentStates.Busy:
                        instrumentNodes[keyValuePair.Key].NodeState = NodeSettings.enState.Busy;
                        instrumentNodes[keyValuePair.Key].ShowsProgress = true;
                        break;
                    case enInstrumentStates.Disabled:
                        instrumentNodes[keyValuePair.Key].NodeState = NodeSettings.enState.Disabled;
                        instrumentNodes[keyValuePair.Key].ShowsProgress = false;
                        break;

                    case enInstrumentStates.Finished:
                        instrumentNodes[keyValuePair.Key].NodeState = NodeSettings.enState.Finished;
                        instrumentNodes[keyValuePair.Key].ShowsProgress = false;
                        // Recorded so that a later re-enable click restores this node as Finished.
                        completedInstruments.Add(keyValuePair.Key);
                        break;
                }
            }
        }

        /// <summary>
        /// Sets the instrument progress.
        /// </summary>
        /// <param name="instrument">The instrument.</param>
        /// <param name="percentFinished">The percent finished.</param>
        internal void SetInstrumentProgress(enTool instrument, int percentFinished)
        {
            // The progress goes straight to the node. The shown code does no range check on
            // percentFinished.
            if (InvokeRequired) { Invoke(new DelegateSetInstrumentProgress(SetInstrumentProgress), new object[] { instrument, percentFinished }); return; }

            if (instrumentNodes.ContainsKey(instrument))
            {
                // Only visible when ShowsProgress was set true by a Busy state in
                // SetInstrumentStates.
                instrumentNodes[instrument].SetProgress(percentFinished);
            }
        }

        /// <summary>
        /// Sets the instrument connection.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <param name="connectionState">State of the connection.</param>
        /// <param name="fixedState">if set to <c>true</c> [fixed state].</param>
        internal void SetInstrumentConnection(enTool source, enTool target, enInstrumentConnectionStates connectionState, bool fixedState)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetInstrumentConnection(SetInstrumentConnection), new object[] { source, target, connectionState, fixedState });
                return;
            }

            // Both tools must have nodes, and GetEdgeTo must find a direct edge from source to
            // target. Otherwise the call does nothing.
            if (instrumentNodes.ContainsKey(source) && instrumentNodes.ContainsKey(target))
            {
                AnalysisNode sourceNode = instrumentNodes[source];
                AnalysisNode targetNode = instrumentNodes[target];
                AnalysisEdge edge = sourceNode.GetEdgeTo(targetNode);

                if (edge != null)
                {
                    // FixedState is assigned before State, for example to mark the edge fixed
                    // while setting it Invisible. This matches how the Network Explorer edges are
                    // set up.
                    edge.FixedState = fixedState;

                    switch (connectionState)
                    {
                        case enInstrumentConnectionStates.Idle:
                            edge.State = EdgeSettings.enState.Active;
                            break;

                        case enInstrumentConnectionStates.Busy:
                            edge.State = EdgeSettings.enState.Busy;
                            break;

                        case enInstrumentConnectionStates.Disabled:
                            edge.State = EdgeSettings.enState.Disabled;
                            break;

                        case enInstrumentConnectionStates.Invisible:
                            edge.State = EdgeSettings.enState.Invisible;
                            break;

                        default:
                            throw new ArgumentOutOfRangeException("connectionState", connectionState, null);
                    }
                }
            }
        }

        #region ActivityEventDisplay

        /// <summary>
        /// Initializes the event display.
        /// </summary>
        private void InitializeEventDisplay()
        {
            // A raster chart in which each event entity gets its own row (trace). The Y range
            // stays fixed at 0 to 10 because auto adjustment is off.
            OverallEvents = new FastLine(0, FastLine.enStyle.Raster)
            {
                Dock = DockStyle.Fill,
                AutoAdjustYAxes = false, //auto adjustment disabled, fixed in the loader for count event
                ToolStripVisible = false,
                XAxisVisible = true,
                YAxisVisible = true,
                LegendVisible = false,
                Settings =
                {
                    SignalTimeUnit = new Unit(enUnit.second, -6),
                    XAxesUnit = new Unit(enUnit.second, 0),
                    SignalUnit = new Unit(enUnit.none),
                    YAxesUnit = new Unit(enUnit.none),
                    YAxesMin = 0,
                    YAxesMax = 10
                },
            };

            // The raster options are reached by casting the chart's settings, which is valid
            // because the chart was created with the Raster style.
            SettingsRasterTrace rasterSettings = (SettingsRasterTrace)OverallEvents.Settings;
            rasterSettings.ShowTraceLabels = true;
            rasterSettings.StackDirection = SettingsRasterTrace.enStackDirection.Top;
            // Clicking a row label selects the row. That raises EvtTraceSelectionChanged, which
            // drives OnEventSelectionChanged.
            rasterSettings.SelectOnLabelClick = true;
            rasterSettings.SelectedTraceLabelColor = Color.FromArgb(0, 111, 180);
            rasterSettings.SelectedTraceBackColor = Color.PaleGreen;
            rasterSettings.SelectedTraceColorBandRatio = 0.8;

            ((RasterTrace)OverallEvents.Traces).EvtTraceSelectionChanged += OnEventSelectionChanged;
        }

        /// <summary>
        /// Called when event selection changes.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void OnEventSelectionChanged(RasterTrace.TraceSelectionChangedEventArgs obj)
        {
            // Builds the set of selected marker IDs from the raster selection. Raster trace IDs
            // equal marker IDs, as assigned in SetEventMarkers.
            Dictionary<int, EventMarkerInfo> newSelection = new Dictionary<int, EventMarkerInfo>();
            List<int> markerIDs = new List<int>();

            foreach (KeyValuePair<int, bool> keyValuePair in obj.TraceSelection)
            {
                if (keyValuePair.Value)
                {
                    // Looks each selected ID up in eventMarkerInfos, so the raster traces must
                    // come from the latest SetEventMarkers call.
                    newSelection.Add(keyValuePair.Key, eventMarkerInfos[keyValuePair.Key]);
                    markerIDs.Add(keyValuePair.Key);
                }
            }
            
            // Rebuilds the activity chart's markers and the list of event time stamps before the
            // selection is reported to listeners.
            SetActivityViewEvents(markerIDs);

            //Notify for changes
            Action<EventSelectionChangedEventArgs> action = EvtEventSelectionChanged;
            // With an empty selection, listeners still get an event with an empty dictionary.
            if (notify && action != null)
            {
                action(new EventSelectionChangedEventArgs(newSelection));
            }
        }

        /// <summary>
        /// Initializes the activity display.
        /// </summary>
        private void InitializeActivityDisplay()
        {
            // An envelope chart of spike counts per bin. The Y range starts at 0 to 10 and is
            // rescaled by SetActivityViewSpikes after data arrives.
            OverallActivity = new FastLine(0, FastLine.enStyle.Envelope)
            {
                Dock = DockStyle.Fill,
                AutoAdjustYAxes = false, //auto adjustment disabled, fixed in the loader for count event
                ToolStripVisible = false,
                XAxisVisible = true,
                YAxisVisible = true,
                AntiAliasing = true,
                LegendVisible = false,
                Settings =
                {
                    EnforceYAxesLabel = "Spikes/Bin",
                    SignalTimeUnit = new Unit(enUnit.second, -6),
                    XAxesUnit = new Unit(enUnit.second, 0),
                    SignalUnit = new Unit(enUnit.none),
                    YAxesUnit = new Unit(enUnit.none),
                    YAxesMin = 0,
                    YAxesMax = 10
                },
            };

            // Exactly one trace, whose label reuses the Y axis label. A conversion factor of 1
            // shows the counts unscaled.
            OverallActivity.Traces.AddTrace(overallActivityTraceID);
            OverallActivity.Traces.SetTraceLabel(overallActivityTraceID, OverallActivity.Settings.EnforceYAxesLabel);
            OverallActivity.Traces.SetTraceConversionFactor(overallActivityTraceID, 1);

            // Interval 0 starts at 0 to 500000, the default manual window. Its width is capped at
            // maximumLoadDuration.
            OverallActivity.Intervals.AddInterval(overallActivityIntervalID, 0, manualIntervalTo);
            OverallActivity.Intervals.SetMaxDuration(overallActivityIntervalID, maximumLoadDuration);
            OverallActivity.Intervals.SetLayout(overallActivityIntervalID,
                Color.FromArgb(0, 111, 180), //same color as tool tree active color: Color.FromArgb(0, 111, 180)
                System.Drawing.Drawing2D.DashStyle.Dash,
                Color.FromArgb(224, 244, 255));

            // The chart raises this when the user drags the interval.
            // OnActivityDisplayEvtIntervalChanged stores the new bounds only in manual mode.
            OverallActivity.Intervals.EvtIntervalChanged += OnActivityDisplayEvtIntervalChanged;
        }

        /// <summary>
        /// Called when activity interval changed.
        /// </summary>
        /// <param name="obj">The event argument object.</param>
        private void OnActivityDisplayEvtIntervalChanged(Interval.IntervalChangedEventArgs obj)
        {
            // In event mode the interval is disabled and is moved only by this code, so any change
            // events are not stored as manual bounds.
            if (currentExploreMode == enExploreMode.Manual)
            {
                manualIntervalFrom = obj.From;
                manualIntervalTo = obj.To;

                LaunchEvtRoiChanged();
            }
        }

        /// <summary>
        /// Launches the evt ROI changed.
        /// </summary>
        private void LaunchEvtRoiChanged()
        {
            // Central place for ROI notifications. Manual moves, event steps and mode switches all
            // come through here.
            Action<RoiChangedEventArgs> action = EvtActivityDisplayRoiChanged;
            if (notify && action != null)
            {
                if (currentExploreMode == enExploreMode.Manual)
                {
                    action(new RoiChangedEventArgs(manualIntervalFrom, manualIntervalTo));
                }
                else if (currentExploreMode == enExploreMode.EventBased)
                {
                    // In event mode nothing is sent while the index is -1 or beyond the list, for
                    // example right after all events were deselected.
                    if (currentEventTimeStampIndex >= 0 && currentEventTimeStampIndex < eventTimeStamps.Count)
                    {
                        action(new RoiChangedEventArgs(eventBasedIntervalFrom, eventBasedIntervalTo));
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Initializes the sensor array.
        /// </summary>
        private void InitializeSensorArray()
        {
            // The map view shows its tool strip and range controls, so users can set the color
            // range. That change is forwarded by OnSensorArrayEvtColorMapMinMax.
            SensorArray = new SensorArrayView
                              {
                                  ToolStripVisible = true,
                                  ToolStripRangeVisible = true,
                                  SignalUnit = new Unit(enUnit.none),
                                  ColorMapUnit = new Unit(enUnit.none)
                              };
            SensorArray.EvtRange += OnSensorArrayEvtColorMapMinMax;
        }

        /// <summary>
        /// Called when sensor array color map min and max changed.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void OnSensorArrayEvtColorMapMinMax(SensorArrayView.RangeEventArgs obj)
        {
            // Forwards the map's range arguments unchanged to this control's subscribers.
            Action<SensorArrayView.RangeEventArgs> action = EvtSensorArrayColorMapMinMax;
            if (notify && action != null)
            {
                action(obj);
            }
        }

        /// <summary>
        /// Sets the processing mode.
        /// </summary>
        /// <param name="mode">The processing mode.</param>
        public void SetMode(enProcessingMode mode)
        {
            // Only stores the mode. It takes effect on the next SetState or
            // EnableStartStopProcessButton call.
            if (InvokeRequired) { Invoke(new DelegateSetMode(SetMode), new object[] { mode }); return; }

            this.mode = mode;
        }

        /// <summary>
        /// Sets the raw data available info.
        /// </summary>
        /// <param name="rawDataAvailable">True, if raw data is available.</param>
        public void SetRawDataAvailable(bool rawDataAvailable)
        {
            // Does not marshal to the UI thread, so callers must already be on it, because the
            // button is updated directly.
            isRawDataAvailable = rawDataAvailable;
            EnableStartStopProcessButton();
        }

        private void EnableStartStopProcessButton()
        {
            // Enabled when raw data exists and either a summary is running, so the button acts as
            // Stop, or the control is Idle in Direct or FromResult mode.
            toolStripButtonCreateSummary.Enabled = isRawDataAvailable && (state == enState.CreateSummary
                                               || (state == enState.Idle && (mode == enProcessingMode.Direct
                                                                         || mode == enProcessingMode.FromResult)));
        }

        /// <summary>
        /// Sets the state.
        /// </summary>
        /// <param name="state">The state.</param>
        public void SetState(enState state)
        {
            // Every state change also recomputes the Create Summary button at the end.
            if (InvokeRequired) { Invoke(new DelegateSetState(SetState), new object[] {state}); return; }

            // Stored before the switch, because EnableStartStopProcessButton and the click handler
            // read this field.
            this.state = state;

            switch (state)
            {
                case enState.Disabled:
                    InstrumentTree.Enabled = false;                    
                    OverallActivity.Enabled = false;
                    toolStripActivity.Enabled = false;
                    OverallEvents.Enabled = false;
                    SensorArray.Enabled = false;
                    toolStripButtonOpenSettingsDialog.Enabled = false;
                    break;

                // Idle enables the activity chart, its tool strip and the sensor array only in
                // Direct mode. Other modes leave them read-only, while the tree and the event
                // chart stay usable.
                case enState.Idle:
                    InstrumentTree.Enabled = true;
                    OverallActivity.Enabled = (mode == enProcessingMode.Direct);
                    toolStripActivity.Enabled = (mode == enProcessingMode.Direct);
                    OverallEvents.Enabled = true;
                    SensorArray.Enabled = (mode == enProcessingMode.Direct);
                    toolStripButtonCreateSummary.Image = Resources.CMOS_MEA_Control_process;
                    toolStripButtonOpenSettingsDialog.Enabled = true;
                    break;

                // While a summary is being created, the button shows the stop icon, and a click
                // then sends Stop (see OnToolStripButtonCreateSummaryClick). Everything else is
                // locked.
                case enState.CreateSummary:
                    toolStripActivity.Enabled = false;
                    InstrumentTree.Enabled = false;
                    OverallActivity.Enabled = false;
                    OverallEvents.Enabled = false;
                    SensorArray.Enabled = false;
                    toolStripButtonCreateSummary.Image = Resources.CMOS_MEA_Control_stop_24;
                    toolStripButtonOpenSettingsDialog.Enabled = false;
                    break;

                // ProcessSegment and ProcessFile lock the same controls and show the process icon.
                // EnableStartStopProcessButton then keeps the button disabled, because the state
                // is neither Idle nor CreateSummary.
                case enState.ProcessSegment:
                    InstrumentTree.Enabled = false;
                    OverallActivity.Enabled = false;
                    toolStripActivity.Enabled = false;
                    OverallEvents.Enabled = false;
                    SensorArray.Enabled = false;
                    toolStripButtonCreateSummary.Image = Resources.CMOS_MEA_Control_process;
                    toolStripButtonOpenSettingsDialog.Enabled = false;
                    break;

                case enState.ProcessFile:
                    InstrumentTree.Enabled = false;
                    OverallActivity.Enabled = false;
                    toolStripActivity.Enabled = false;
                    OverallEvents.Enabled = false;
                    SensorArray.Enabled = false;
                    toolStripButtonCreateSummary.Image = Resources.CMOS_MEA_Control_process;
                    toolStripButtonOpenSettingsDialog.Enabled = false;
                    break;
            }

            // Runs for every state, including Disabled, because the switch does not touch the
            // button's Enabled flag.
            EnableStartStopProcessButton();				   
        }

        /// <summary>
        /// Sends the command.
        /// </summary>
        /// <param name="command">The command.</param>
        private void SendCommand(enCommand command)
        {
            // All toolbar commands go through here, so clearing notify also silences them.
            Action<ControlEventArgs> action = EvtControl;
            if (notify && (action != null))
            {
                action(new ControlEventArgs(command));
            }
        }
        #region GUI events

        /// <summary>
        /// Called when a tool strip button create spikes has been clicked.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnToolStripButtonCreateSummaryClick(object sender, EventArgs e)
        {            
            // The same button starts in Idle and stops in CreateSummary. In any other state a
            // click sends nothing.
            if(state == enState.Idle)
            {
                SendCommand(enCommand.StartCreateSummary);
            }
            else if (state == enState.CreateSummary)
            {
                SendCommand(enCommand.Stop);
            }
        }

        /// <summary>
        /// Raises the tool strip open settings dialog click event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        private void OnToolStripOpenSettingsDialogClick(object sender, EventArgs e)
        {
            // Sent regardless of state. The settings button is simply disabled in non-Idle states
            // by SetState.
            SendCommand(enCommand.Settings);
        }

        /// <summary>
        /// Called when a tool strip button navigate manual has been clicked.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnToolStripButtonNavigateManualClick(object sender, EventArgs e)
        {
            SetExploreMode(enExploreMode.Manual);
        }

        /// <summary>
        /// Called when a tool strip button navigate events has been clicked.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnToolStripButtonNavigateEventsClick(object sender, EventArgs e)
        {
            SetExploreMode(enExploreMode.EventBased);
        }

        /// <summary>
        /// Sets the current exploration mode.
        /// </summary>
        /// <param name="exploreMode">The exploration mode.</param>
        private void SetExploreMode(enExploreMode exploreMode)
        {
            // The guard also stops repeated clicks on an already checked mode button from
            // reapplying the interval or jumping back to the first event.
            if (currentExploreMode == exploreMode)
            {
                return;
            }

            currentExploreMode = exploreMode;

            // The pre and post spinners and their labels only affect event mode, so they are
            // greyed out in manual mode.
            bool eventBasedEnabled = (currentExploreMode == enExploreMode.EventBased);
            
            //Enable the interval tools in the toolstrip if exploration is event based
            toolStripLabelPreInterval1.Enabled = eventBasedEnabled;
            toolStripNumericUpDownPreInterval.Enabled = eventBasedEnabled;
            toolStripLabelPreInterval2.Enabled = eventBasedEnabled;

            toolStripLabelPostInterval1.Enabled = eventBasedEnabled;
            toolStripNumericUpDownPostInterval.Enabled = eventBasedEnabled;
            toolStripLabelPostInterval2.Enabled = eventBasedEnabled;

            if (currentExploreMode == enExploreMode.Manual)
            {
                toolStripButtonNavigateManual.Checked = true;
                toolStripButtonNavigateEvents.Checked = false;

                // Manual mode lets the user drag the interval again and puts back the saved manual
                // window, which was kept while event mode was active.
                OverallActivity.Intervals.Enable(overallActivityIntervalID, true);
                OverallActivity.Intervals.SetVisible(overallActivityIntervalID, true);
                OverallActivity.Intervals.SetPosition(overallActivityIntervalID, manualIntervalFrom, manualIntervalTo);

                LaunchEvtRoiChanged();
            }
            else if (exploreMode == enExploreMode.EventBased)
            {
                toolStripButtonNavigateManual.Checked = false;
                toolStripButtonNavigateEvents.Checked = true;

                // Event mode locks the interval against dragging. It is shown only when there are
                // events to centre it on.
                OverallActivity.Intervals.Enable(overallActivityIntervalID, false);
                OverallActivity.Intervals.SetVisible(overallActivityIntervalID, eventTimeStamps.Count > 0);

                if (eventTimeStamps.Count > 0)
                {
                    // Entering event mode always starts at the first time stamp, which also sets
                    // the window and raises an ROI event.
                    currentEventTimeStampIndex = 0;
                    SetActivityIntervalToEvent(currentEventTimeStampIndex);
                }          
            }
        }

        /// <summary>
        /// Called when a tool strip button previous event has been clicked.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnToolStripButtonPreviousEventClick(object sender, EventArgs e)
        {
            if (currentExploreMode == enExploreMode.EventBased)
            {
                // Wraps to the last event when stepping back from the first. For example, with 3
                // events, index 0 becomes 2. With no events, the index stays and
                // SetActivityIntervalToEvent resets the window to -1.
                if (currentEventTimeStampIndex > 0)
                {
                    currentEventTimeStampIndex--;
                }
                else if (eventTimeStamps.Count > 0)
                {
                    currentEventTimeStampIndex = eventTimeStamps.Count - 1;
                }

                SetActivityIntervalToEvent(currentEventTimeStampIndex);
            }
            else if (currentExploreMode == enExploreMode.Manual)
            {
                // Manual stepping back stops once the window start has reached 0.
                if (manualIntervalFrom <= 0)
                {
                    return;
                }

                // Shifts the window back by its own width, but never below 0. For example, 300000
                // to 800000 has width 500000, clamped to 300000, so the window moves to 0 to
                // 500000 and keeps its width.
                double span = manualIntervalTo - manualIntervalFrom;
                span = Math.Min(span, manualIntervalFrom);
                manualIntervalFrom = manualIntervalFrom - span;
                manualIntervalTo = manualIntervalTo - span;

                OverallActivity.Intervals.SetPosition(overallActivityIntervalID, manualIntervalFrom, manualIntervalTo);
                LaunchEvtRoiChanged();
            }
        }

        /// <summary>
        /// Called when a tool strip button next event has been clicked.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnToolStripButtonNextEventClick(object sender, EventArgs e)
        {
            if (currentExploreMode == enExploreMode.EventBased)
            {
                // Wraps from the last event back to index 0. With an empty list, the index is left
                // as is and the window resets to -1.
                if (currentEventTimeStampIndex < eventTimeStamps.Count - 1)
                {
                    currentEventTimeStampIndex++;
                }
                else if (eventTimeStamps.Count > 0)
                {
                    currentEventTimeStampIndex = 0;
                }

                SetActivityIntervalToEvent(currentEventTimeStampIndex);
            }
            else if (currentExploreMode == enExploreMode.Manual)
            {
                // Manual stepping forward stops once the window end has reached the
                // event chart's X-axis span.
                if (manualIntervalTo >= OverallEvents.Settings.XAxesSpan)
                {
                    return;
                }

                // Shifts forward by the window width, clamped so the end stops at the event
                // chart's X-axis span. For example, with span 2,000,000, 1,200,000 to 1,700,000
                // moves by 300,000 to 1,500,000 to 2,000,000.
                double span = manualIntervalTo - manualIntervalFrom;
                span = Math.Min(span, OverallEvents.Settings.XAxesSpan - manualIntervalTo);
                manualIntervalFrom = manualIntervalFrom + span;
                manualIntervalTo = manualIntervalTo + span;

                OverallActivity.Intervals.SetPosition(overallActivityIntervalID, manualIntervalFrom, manualIntervalTo);
                LaunchEvtRoiChanged();
            }
        }

        /// <summary>
        /// Sets the activity interval to event.
        /// </summary>
        /// <param name="timeStampIndex">Index of the time stamp.</param>
        private void SetActivityIntervalToEvent(int timeStampIndex)
        {
            // Out-of-range indexes, including the -1 sentinel, clear the event window to -1 and
            // send no ROI event.
            if (timeStampIndex < eventTimeStamps.Count && timeStampIndex >= 0)
            {
                // Spinner values are milliseconds and time stamps are microseconds, hence the
                // factor 1000. For example, an event at 2,000,000 with pre 5 and post 50 gives
                // 1,995,000 to 2,050,000.
                eventBasedIntervalFrom = eventTimeStamps[timeStampIndex] - ((long)toolStripNumericUpDownPreInterval.Value * 1000);
                eventBasedIntervalTo = eventTimeStamps[timeStampIndex] + ((long)toolStripNumericUpDownPostInterval.Value * 1000);
                OverallActivity.Intervals.SetPosition(overallActivityIntervalID, eventBasedIntervalFrom, eventBasedIntervalTo);

                LaunchEvtRoiChanged();
            }
            else
            {
                // The manual window and the chart interval are left unchanged here. Only the event
                // bounds are cleared.
                eventBasedIntervalFrom = -1;
                eventBasedIntervalTo = -1;
            }
        }

        /// <summary>
        /// Called when toolstrip event interval numeric up down values changed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void OnToolStripNumericUpDownIntervalValueChanged(object sender, EventArgs e)
        {
            // keep the right sum for pre and post time to prevent trigger position out of current time stamp interval
            toolStripNumericUpDownPreInterval.Maximum = 3000 - toolStripNumericUpDownPostInterval.Value;
            // Each spinner's maximum is 3000 minus the other's value. With the defaults 5 and 50,
            // pre may go up to 2950 and post up to 2995, so the window never exceeds 3000 ms,
            // which is maximumLoadDuration.
            toolStripNumericUpDownPostInterval.Maximum = 3000 - toolStripNumericUpDownPreInterval.Value;

            // Re-centres the current event with the new pre and post widths. When no event is
            // selected (index -1), only the event bounds are reset.
            SetActivityIntervalToEvent(currentEventTimeStampIndex);
        }
        #endregion

        /// <summary>
        /// Sets the event markers.
        /// </summary>
        /// <param name="eventStreams">The event streams.</param>
        internal void SetEventMarkers(DataBufferEvent<uint> eventStreams)
        {
            if (InvokeRequired) { Invoke(new DelegateSetEventMarkers(SetEventMarkers), new object[] { eventStreams }); return; }

            // Kept for SetActivityViewEvents, which walks these streams again when the raster
            // selection changes.
            this.eventStreams = eventStreams;
            eventMarkerInfos.Clear();

            // All rows and markers are rebuilt from scratch, so marker IDs always restart at 0 for
            // each new set of streams.
            OverallEvents.Traces.RemoveTraces();
            OverallEvents.Markers.RemoveMarkerEntities();

            // One ID per entity across all streams. For example, two streams with 3 and 2 entities
            // give IDs 0 to 4, used as raster trace, marker entity and eventMarkerInfos key.
            int markerID = 0; //ascending counter for marker ids

            //Initialize traces
            foreach (Guid streamID in eventStreams.Streams.Keys)
            {
                foreach (int eventID in eventStreams.Streams[streamID].Entities.Keys)
                {
                    OverallEvents.Traces.AddTrace(markerID);
                    OverallEvents.Traces.SetTraceLabel(markerID, eventStreams.Streams[streamID].Entities[eventID].Label);
                    // Records which stream and entity each ID stands for. SetActivityViewEvents
                    // uses this to map stream entities back to display IDs.
                    eventMarkerInfos.Add(markerID, new EventMarkerInfo(markerID, streamID, eventID));

                    markerID++;
                }
            }

            #region init markers

            // One distinguishable color per entity. The modulo below keeps the index in range if
            // the list comes back shorter.
            List<Color> colors = DistinguishableColors.Create(markerID);
            // The second pass walks the same unchanged dictionaries in the same order. Resetting
            // the counter therefore reproduces the IDs from the first pass.
            markerID = 0;
            //Initialize markers
            foreach (Guid streamID in eventStreams.Streams.Keys)
            {
                int entityIndex = 0;
                foreach (int eventID in eventStreams.Streams[streamID].Entities.Keys)
                {
                    string markerLabel = eventStreams.Streams[streamID].Entities[eventID].Label;
                    Color markerColor = colors[markerID % colors.Count];
                    // For digital input streams, the first five entities of each stream get fixed
                    // colors by position. Later entities keep their generated color.
                    if (eventStreams.Streams[streamID].DataSubType == enEventSubType.DigitalInput)
                    {
                        switch (entityIndex)
                        {
                            case 0:
                                markerColor = Color.Green;
                                break;
                            case 1:
                                markerColor = Color.Red;
                                break;
                            case 2:
                                markerColor = Color.Lime;
                                break;
                            case 3:
                                markerColor = Color.Orange;
                                break;
                            case 4:
                                markerColor = Color.Magenta;
                                break;
                        }
                    }
                    eventMarkerInfos[markerID].DisplayMarkerColor = markerColor;
                    eventMarkerInfos[markerID].DisplayPointerStyle = MarkerTool.enPointerStyle.LineVertical;
                    eventMarkerInfos[markerID].DisplayPointerSize = new Size(2, 5);

                    // Each marker entity covers only the raster trace with the same ID, so its
                    // ticks are drawn in that entity's own row.
                    OverallEvents.Markers.AddNewMarkerEntity(markerID, new List<int>() { markerID });
                    OverallEvents.Markers.SetMarkerEntityPosition(markerID, MarkerTool.enMarkerPos.DownRight);
                    OverallEvents.Markers.SetMarkerEntityMovable(markerID, false);
                    OverallEvents.Markers.SetMarkerEntityTitle(markerID, markerLabel);
                    OverallEvents.Markers.SetMarkerEntityColor(markerID, eventMarkerInfos[markerID].DisplayMarkerColor);
                    OverallEvents.Markers.SetMarkerEntityPointer(markerID, eventMarkerInfos[markerID].DisplayPointerStyle,
                                                          eventMarkerInfos[markerID].DisplayPointerSize);
                    OverallEvents.Markers.AssignMarkerEntityToRasterTrace(markerID, markerID);
                    // One marker tick per event occurrence, placed at its time stamp.
                    foreach (var dataEvent in eventStreams.Streams[streamID].Entities[eventID].Data)
                    {
                        OverallEvents.Markers.AddMarker(markerID, dataEvent.TimeStamp);
                    }

                    entityIndex++;
                    markerID++;
                }
                
            }
            #endregion

            // After new content is loaded, the zoom history is reset so earlier zoom steps do not
            // refer to the old data.
            OverallEvents.Zoom.ResetZoomHistory(true);
        }

        /// <summary>
        /// Clears the event markers.
        /// </summary>
        internal void ClearEventMarkers()
        {
            if (InvokeRequired) { Invoke(new DelegateClearEventMarkers(ClearEventMarkers)); return; }

            // After this, OnEventSelectionChanged would find no marker info until SetEventMarkers
            // runs again.
            eventMarkerInfos.Clear();

            OverallEvents.Traces.RemoveTraces();
            OverallActivity.Markers.RemoveMarkerEntities();

            // Event mode cannot continue without events, so the control falls back to manual mode
            // and disables the event navigation button.
            if (currentExploreMode == enExploreMode.EventBased)
            {                
                // notify is cleared so that the switch to Manual sends no ROI event. It is
                // restored afterwards rather than set true, to respect an outer suppression.
                bool oldNotify = notify;
                //Set Mode Manual without notification
                notify = false;
                SetExploreMode(enExploreMode.Manual);
                toolStripButtonNavigateEvents.Enabled = false;
                //Restore notification setting
                notify = oldNotify;
            }
        }

        /// <summary>
        /// Sets the activity view spikes.
        /// </summary>
        /// <param name="spikes">The spikes.</param>
        /// <param name="recordingDuration">Duration of the recording.</param>
        /// <param name="spikeCountBinning">The spike count binning value.</param>
        internal void SetActivityViewSpikes(Dictionary<int,List<DataSpike>> spikes, long recordingDuration,
            long spikeCountBinning)
        {
            if (InvokeRequired)
            {
                Invoke(new DelegateSetActivityViewSpikes(SetActivityViewSpikes), spikes, recordingDuration, spikeCountBinning);
                return;
            }

            // The bin count comes from integer division, so a remainder is dropped. For example,
            // 1,050,000 / 100,000 gives 10 bins. A binning of 0 raises a DivideByZeroException.
            int spikeCountArrayLength = (int) (recordingDuration/spikeCountBinning);
            // Counts are summed over all channels into one array, so the chart shows total spikes
            // per bin.
            long[] spikeCounts = new long [spikeCountArrayLength];

            foreach (int spikeChannelID in spikes.Keys)
            {
                foreach ( DataSpike spike in spikes[spikeChannelID])
                {
                    // Spikes at or after the recording duration are skipped, which keeps the
                    // computed index below the array length.
                    if (spike.TimeStamp < recordingDuration)
                    {
                        // The bin is chosen by the time stamp's fraction of the duration, so bins
                        // stretch to cover the dropped remainder. For example, 1,040,000 of
                        // 1,050,000 with 10 bins gives 9.9, so bin 9.
                        spikeCounts[(int) (((double) spike.TimeStamp/recordingDuration)*spikeCountArrayLength)]++;
                    }
                }
            }
            
            // The whole count array goes to the single activity trace, and the Y axis is then
            // fitted to it.
            OverallActivity.AddDataConverted(overallActivityTraceID, 0, spikeCounts);

            OverallActivity.Zoom.YAdjustSignal();
        }

        /// <summary>
        /// Sets the activity view events.
        /// </summary>
        /// <param name="selectedMarkerIDs">The selected markers.</param>
        private void SetActivityViewEvents(List<int> selectedMarkerIDs)
        {
            //Clean old markers
            OverallActivity.Markers.RemoveMarkerEntities();

            //Save currently selected event
            long currentEventTimestamp = -1;
            // In event mode the shown time stamp is saved before the list is rebuilt, so the same
            // event can be found again afterwards.
            if (eventTimeStamps.Count > 0 && currentExploreMode == enExploreMode.EventBased)
            {
                currentEventTimestamp = eventTimeStamps[currentEventTimeStampIndex];
            }

            //Create new markers
            eventTimeStamps.Clear();
            // Until SetEventMarkers has run, no markers are built and the list stays empty.
            if (eventStreams != null)
            {
                foreach (Guid streamID in eventStreams.Streams.Keys)
                {
                    foreach (int eventID in eventStreams.Streams[streamID].Entities.Keys)
                    {
                        // Finds the display ID for this stream entity by a linear search over
                        // eventMarkerInfos. -1 means the entity has no marker.
                        Int32 currentMarkerID = -1;

                        //Find correct marker ID, to be able to take the right marker color
                        foreach (EventMarkerInfo markerInfo in eventMarkerInfos.Values)
                        {
                            if (streamID == markerInfo.StreamID && eventID == markerInfo.EventID)
                            {
                                currentMarkerID = markerInfo.DisplayMarkerID;
                                break;
                            }
                        }

                        if (currentMarkerID != -1)
                        {
                            // Only entities selected in the raster chart get a marker entity in
                            // the activity chart, reusing the raster entity's color and pointer.
                            if (selectedMarkerIDs.Contains(currentMarkerID))
                            {
                                // Activity markers are not tied to any trace (empty list), unlike
                                // the raster markers, which are each bound to their own row.
                                OverallActivity.Markers.AddNewMarkerEntity(currentMarkerID, new List<int>());
                                OverallActivity.Markers.SetMarkerEntityPosition(currentMarkerID, MarkerTool.enMarkerPos.Up_Right);
                                OverallActivity.Markers.SetMarkerEntityMovable(currentMarkerID, false);
                                OverallActivity.Markers.SetMarkerEntityTitle(currentMarkerID, eventStreams.Streams[streamID].Entities[eventID].Label);
                                OverallActivity.Markers.SetMarkerEntityColor(currentMarkerID, eventMarkerInfos[currentMarkerID].DisplayMarkerColor);
                                OverallActivity.Markers.SetMarkerEntityPointer(currentMarkerID, eventMarkerInfos[currentMarkerID].DisplayPointerStyle,
                                                                      eventMarkerInfos[currentMarkerID].DisplayPointerSize);

                                //Add time stamps
                                foreach (DataEvent<uint> dataEvent in eventStreams.Streams[streamID].Entities[eventID].Data)
                                {
                                    OverallActivity.Markers.AddMarker(currentMarkerID, dataEvent.TimeStamp);

                                    // Several entities can share a time stamp. Each distinct time
                                    // is kept once, so stepping visits it only once.
                                    if (!eventTimeStamps.Contains(dataEvent.TimeStamp))
                                    {
                                        eventTimeStamps.Add(dataEvent.TimeStamp);
                                    }
                                }
                            }        
                        }
                    }
                }                
            }

            // Sorting gives chronological stepping regardless of stream order. For example, stamps
            // collected as 900, 100, 500 become 100, 500, 900.
            eventTimeStamps.Sort();

            if (eventTimeStamps.Count > 0)
            {
                // Event navigation becomes available as soon as any selected event has a time
                // stamp.
                toolStripButtonNavigateEvents.Enabled = true;
                // The index jumps back to the first event only when the previously shown time
                // stamp disappeared from the selection. Otherwise the index follows that time stamp.
                if (currentExploreMode == enExploreMode.EventBased && !eventTimeStamps.Contains(currentEventTimestamp))
                {
                    currentEventTimeStampIndex = 0;
                    // Jumping to the first event also moves the interval and raises an ROI event.
                    SetActivityIntervalToEvent(currentEventTimeStampIndex);
                }
                else if (currentExploreMode == enExploreMode.EventBased)
                {
                    // The index follows the saved time stamp. For example, with [100, 500, 900] at
                    // 500, a new list [500, 900] gives index 0, and the interval stays where it
                    // was.
                    currentEventTimeStampIndex = eventTimeStamps.IndexOf(currentEventTimestamp);
                }
            }
            else
            {
                //reset current event index
                currentEventTimeStampIndex = -1;
                // With nothing selected, event navigation is disabled. Event mode then falls back
                // to manual, and that switch sends an ROI event for the manual window.
                toolStripButtonNavigateEvents.Enabled = false;
                if (currentExploreMode == enExploreMode.EventBased)
                {
                    //switch to manual
                    SetExploreMode(enExploreMode.Manual);
                }
            }           
        }

        /// <summary>
        /// Sets the activity view tick.
        /// </summary>
        /// <param name="tick">The tick.</param>
        internal void SetActivityViewTick(long tick)
        {
            // Only stores the tick setting of the activity chart. Its effect on drawing is up to
            // the chart.
            if (InvokeRequired) { Invoke(new DelegateSetActivityViewTick(SetActivityViewTick), new object[] { tick }); return; }

            OverallActivity.Settings.Tick = tick;
        }

        /// <summary>
        /// Sets the activity region of interest.
        /// </summary>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        internal void SetActivityRoiSelection(long from, long to)
        {
            if (InvokeRequired) { Invoke(new DelegateSetActivityRoiSelection(SetActivityRoiSelection), new object[] { from, to }); return; }

            // Moves the interval from outside without raising an ROI event from this method. The
            // bounds are kept as the manual window only while in manual mode.
            OverallActivity.Intervals.SetPosition(overallActivityIntervalID, from, to);

            // In event mode the external position is shown but not stored. The next event step or
            // pre/post change replaces it.
            if (currentExploreMode == enExploreMode.Manual)
            {
                manualIntervalFrom = from;
                manualIntervalTo = to;
            }
        }

        /// <summary>
        /// Resets the activity axes.
        /// </summary>
        /// <param name="xMin">The x minimum.</param>
        /// <param name="xMax">The x maximum.</param>
        internal void ResetActivityAxes(long xMin, long xMax)
        {
            if (InvokeRequired) { Invoke(new DelegateResetActivityAxes(ResetActivityAxes), new object[] { xMin, xMax }); return; }

            // xMax serves as both the span limit of the chart's tool strip and the current span,
            // so the whole range is shown.
            OverallActivity.SetXAxisMinimum(xMin);
            OverallActivity.ToolStripXSpanMaximum = xMax;
            OverallActivity.XSpan(xMax);
            // Unlike the event chart's span, this value is not used by manual stepping, which
            // checks OverallEvents.Settings.XAxesSpan.
            OverallActivity.Settings.XAxesSpan = xMax;
            OverallActivity.Zoom.ResetZoomHistory(true);
        }

        /// <summary>
        /// Clears the spike data.
        /// </summary>
        internal void ClearSpikeData()
        {
            if (InvokeRequired) { Invoke(new DelegateClearSpikeData(ClearSpikeData)); return; }

            // Clears both the activity data and the sensor map. Event markers and the interval
            // position are kept.
            OverallActivity.Traces.ClearData();
            SensorArray.ClearMap();
        }

        /// <summary>
        /// Sets the event view tick.
        /// </summary>
        /// <param name="tick">The tick.</param>
        internal void SetEventViewTick(long tick)
        {
            if (InvokeRequired) { Invoke(new DelegateSetEventViewTick(SetEventViewTick), new object[] { tick }); return; }

            OverallEvents.Settings.Tick = tick;
        }

        /// <summary>
        /// Resets the event axes.
        /// </summary>
        /// <param name="xMin">The x minimum.</param>
        /// <param name="xMax">The x maximum.</param>
        internal void ResetEventAxes(int xMin, long xMax)
        {
            if (InvokeRequired) { Invoke(new DelegateResetEventAxes(ResetEventAxes), new object[] { xMin, xMax }); return; }

            // Also sets the limit used by manual next stepping, because
            // OnToolStripButtonNextEventClick compares against OverallEvents.Settings.XAxesSpan.
            OverallEvents.SetXAxisMinimum(xMin);
            OverallEvents.ToolStripXSpanMaximum = xMax;
            OverallEvents.XSpan(xMax);
            OverallEvents.Settings.XAxesSpan = xMax;
            OverallEvents.Zoom.ResetZoomHistory(true);
        }

        /// <summary>
        /// Sets the sensor array toolstrip color map maximum.
        /// </summary>
        /// <param name="max">The maximum.</param>
        internal void SetSensorArrayToolStripColorMapMax(long max)
        {
            if (InvokeRequired) { Invoke(new DelegateSetSensorArrayToolStripColorMapMax(SetSensorArrayToolStripColorMapMax), new object[] { max }); return; }

            // Adjusts only the range of the map's tool strip. The map and its legend are left as
            // they are.
            SensorArray.SetToolStripRange(max);
        }

        /// <summary>
        /// Sets the sensor array map.
        /// </summary>
        /// <param name="mapCreatorEventArgs">The <see cref="MapCreator.DataEventArgs"/> instance containing the event data.</param>
        internal void SetSensorArrayMap(MapCreator.DataEventArgs mapCreatorEventArgs)
        {
            if (InvokeRequired) { Invoke(new DelegateSetSensorArrayMap(SetSensorArrayMap), new object[] { mapCreatorEventArgs }); return; }

            // The map is always replaced. Legend, colors and tool strip range are refreshed only
            // when the event args ask for it.
            SensorArray.SetMap(mapCreatorEventArgs.Map, false);
            // When updated, the legend shows the map minimum and maximum as text, and the tool
            // strip range follows the new maximum.
            if (mapCreatorEventArgs.UpdateColors)
            {
                string minLegend = mapCreatorEventArgs.MapMin.ToString();
                string maxLegend = mapCreatorEventArgs.MapMax.ToString();

                SensorArray.SetLegend(minLegend, maxLegend, mapCreatorEventArgs.Colors);
                SensorArray.SetToolStripRange(mapCreatorEventArgs.MapMax);
            }
        }

        #region invoke methods

        /// <summary>
        /// Delegate types for the InvokeRequired re-entry in the setters above. Each matches its
        /// method's signature so that Invoke can call it on the UI thread.
        /// </summary>
        private delegate void DelegateSetMode(enProcessingMode mode);
        private delegate void DelegateSetState(enState state);
        private delegate void DelegateSetInstrumentStates(Dictionary<enTool, enInstrumentStates> instrumentStates);
        private delegate void DelegateSetInstrumentProgress(enTool instrument, int percentFinished);
        private delegate void DelegateSetInstrumentConnection(enTool source, enTool target, enInstrumentConnectionStates connectionState,
                                                              bool fixedState);

        private delegate void DelegateSetEventMarkers(DataBufferEvent<uint> eventStreams);
        private delegate void DelegateClearEventMarkers();
        private delegate void DelegateSetActivityViewSpikes(Dictionary<int,List<DataSpike>> spikes, long recordingDuration, long spikeCountBinning);
        private delegate void DelegateSetActivityViewTick(long tick);
        private delegate void DelegateSetActivityRoiSelection(long from, long to);
        private delegate void DelegateResetActivityAxes(long xMin, long xMax);
        private delegate void DelegateClearSpikeData();

        private delegate void DelegateSetEventViewTick(long tick);
        private delegate void DelegateResetEventAxes(int xMin, long xMax);
        private delegate void DelegateSetSensorArrayToolStripColorMapMax(long max);
        private delegate void DelegateSetSensorArrayMap(MapCreator.DataEventArgs mapCreatorEventArgs);

        #endregion invoke methods
    }
}
