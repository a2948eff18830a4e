using System;
using System.Collections.Generic;
using System.Drawing;
using Branelor.DataStream;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// Display settings of a <see cref="FastLine"/>: units, time span, value range and the per-trace settings.
    /// Changes take effect at once.
    /// </summary>
    public class SettingsLineTrace
    {
        /// <summary>
        /// Where the first trace's row lies in the row styles.
        /// </summary>
        public enum enStackDirection
        {
            /// <summary>First trace at the bottom, later ones above.</summary>
            Bottom,
            /// <summary>First trace at the top, later ones below.</summary>
            Top
        }

        private readonly FastLine owner;
        private long xAxesSpan = 1000000;
        private Unit signalTimeUnit = new Unit(enUnit.second, -6);
        private Unit xAxesUnit = new Unit(enUnit.second, 0);
        private Unit signalUnit = new Unit(enUnit.Volt, -9);
        private Unit yAxesUnit = new Unit(enUnit.Volt, -6);
        private int yAxesMin = -100;
        private int yAxesMax = 100;
        private string enforceYAxesLabel = string.Empty;
        private bool showTraceLabels;
        private int traceDistance = 1;
        private enStackDirection stackDirection = enStackDirection.Bottom;

        internal SettingsLineTrace(FastLine owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Whether setting <see cref="XAxesSpan"/> also changes the span shown.
        /// </summary>
        public bool UpdateXAxes { get; set; }

        /// <summary>
        /// Time between two samples, in signal time units; used by the samples added next.
        /// </summary>
        public long Tick { get; set; } = 1;

        /// <summary>
        /// The time span of the data, in signal time units. It changes the span shown only while
        /// <see cref="UpdateXAxes"/> is true.
        /// </summary>
        public long XAxesSpan
        {
            get { return xAxesSpan; }
            set
            {
                xAxesSpan = value;
                if (UpdateXAxes)
                {
                    owner.XSpan(value);
                }
            }
        }

        /// <summary>
        /// Unit of the times passed in, e.g. (s, -6) for µs.
        /// </summary>
        public Unit SignalTimeUnit
        {
            get { return signalTimeUnit; }
            set { signalTimeUnit = value; owner.OnSettingsChanged(true); }
        }

        /// <summary>
        /// Unit the time axis is labelled in.
        /// </summary>
        public Unit XAxesUnit
        {
            get { return xAxesUnit; }
            set { xAxesUnit = value; owner.OnSettingsChanged(true); }
        }

        /// <summary>
        /// Unit of the samples passed in, e.g. (V, -9) for nV.
        /// </summary>
        public Unit SignalUnit
        {
            get { return signalUnit; }
            set { signalUnit = value; owner.OnSettingsChanged(true); }
        }

        /// <summary>
        /// Unit the value axis is labelled in.
        /// </summary>
        public Unit YAxesUnit
        {
            get { return yAxesUnit; }
            set { yAxesUnit = value; owner.OnSettingsChanged(true); }
        }

        /// <summary>
        /// Lowest value shown when the value axis is not adjusted automatically, in value axis units.
        /// </summary>
        public int YAxesMin
        {
            get { return yAxesMin; }
            set { yAxesMin = value; owner.ApplyYAxis(); }
        }

        /// <summary>
        /// Highest value shown when the value axis is not adjusted automatically, in value axis units.
        /// </summary>
        public int YAxesMax
        {
            get { return yAxesMax; }
            set { yAxesMax = value; owner.ApplyYAxis(); }
        }

        /// <summary>
        /// Factor from signal time units to time axis units, e.g. 1e-6 from µs to s.
        /// </summary>
        public double XAxisUnitFactor => Factor(signalTimeUnit, xAxesUnit);

        /// <summary>
        /// Factor from signal units to value axis units, e.g. 1e-3 from nV to µV.
        /// </summary>
        public double YAxisUnitFactor => Factor(signalUnit, yAxesUnit);

        /// <summary>
        /// Caption of the value axis instead of its unit; empty shows the unit.
        /// </summary>
        public string EnforceYAxesLabel
        {
            get { return enforceYAxesLabel; }
            set { enforceYAxesLabel = value ?? string.Empty; owner.OnSettingsChanged(false); }
        }

        /// <summary>
        /// The settings of each trace, by trace ID.
        /// </summary>
        public Dictionary<int, SettingsTraceItem> SettingsTrace { get; } = new Dictionary<int, SettingsTraceItem>();

        /// <summary>
        /// Whether the row styles write each trace's label in its row.
        /// </summary>
        public bool ShowTraceLabels
        {
            get { return showTraceLabels; }
            set { showTraceLabels = value; owner.Chart.Invalidate(); }
        }

        /// <summary>
        /// Height of one row in the row styles, in value axis units.
        /// </summary>
        public int TraceDistance
        {
            get { return traceDistance; }
            set { traceDistance = value; owner.OnSettingsChanged(true); }
        }

        /// <summary>
        /// Where the first trace's row lies in the row styles.
        /// </summary>
        public enStackDirection StackDirection
        {
            get { return stackDirection; }
            set { stackDirection = value; owner.OnSettingsChanged(true); }
        }

        /// <summary>
        /// Sets YAxesMin and YAxesMax together.
        /// </summary>
        internal void SetYRange(int min, int max)
        {
            yAxesMin = min;
            yAxesMax = max;
            owner.ApplyYAxis();
        }

        /// <summary>
        /// Factor from values in unit from to values in unit to: the powers of ten, with ms counted as 1e-3 s.
        /// </summary>
        private static double Factor(Unit from, Unit to)
        {
            return Math.Pow(10, Power(from) - Power(to));
        }

        private static int Power(Unit unit)
        {
            return unit.Exponent + (unit.Type == enUnit.ms ? -3 : 0);
        }
    }

    /// <summary>
    /// Settings of one trace.
    /// </summary>
    public class SettingsTraceItem
    {
        /// <summary>
        /// Name of the trace, shown in the legend and, for the row styles, in its row.
        /// </summary>
        public string Label { get; set; } = string.Empty;

        /// <summary>
        /// Factor from raw samples (<see cref="FastLine.AddData"/>) to signal units.
        /// </summary>
        public int ConversionFactor { get; set; } = 1;

        /// <summary>
        /// Colour of the trace.
        /// </summary>
        public Color Color { get; set; }
    }

    /// <summary>
    /// Settings of the row styles: the selection of rows by a click on their labels and how selected rows look.
    /// </summary>
    public class SettingsRasterTrace : SettingsLineTrace
    {
        internal SettingsRasterTrace(FastLine owner) : base(owner)
        {
        }

        /// <summary>
        /// Whether a click on a row's label selects or deselects the row.
        /// </summary>
        public bool SelectOnLabelClick { get; set; }

        /// <summary>
        /// Colour of the labels of selected rows.
        /// </summary>
        public Color SelectedTraceLabelColor { get; set; } = Color.Blue;

        /// <summary>
        /// Colour of the band behind selected rows.
        /// </summary>
        public Color SelectedTraceBackColor { get; set; } = Color.LightBlue;

        /// <summary>
        /// Share of the row height the band covers (0..1).
        /// </summary>
        public double SelectedTraceColorBandRatio { get; set; } = 1d;
    }
}
