/*
 * Shows a histogram of a list of doubles in a TeeChart chart, with a threshold cursor and a save
 * button. Draw can be called from any thread: it sorts a copy of the values into fixed-width bins
 * through ComputeBins, plots one bar per bin centre and fits the axes to the data. The cursor is
 * either movable, with clicks moving an active CursorTool whose changes raise EvtCursorMoved, or
 * fixed, with the tool inactive and the AfterDraw handler painting the line itself. The
 * userChangeCursor flag is lowered around programmatic moves of the tool so that those moves do
 * not raise EvtCursorMoved. The save button writes the plotted bins as CSV text or the chart as a
 * PNG, BMP or JPEG image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Steema.TeeChart;
using System.Drawing;
using Steema.TeeChart.Drawing;
using System.Runtime.ExceptionServices;
using System.Security;
using Steema.TeeChart.Tools;
using Branelor.TChart.FastLine;
using CursorTool = Steema.TeeChart.Tools.CursorTool;
using System.Globalization;


namespace Branelor.CMOS.NetworkExplorer
{
	public class TChartHistogram : UserControl, IThresholdCursor
    {
        private TChartWithMutex histogramChart;
        private Steema.TeeChart.Styles.Histogram histogramSeries;
        private ToolStrip toolStrip;
        private ToolStripButton toolStripButtonSave;

        private CursorTool cursor;
        /// <summary>
        /// Cleared while code sets cursor.XValue, so OnCursorChange drops the Change event that the
        /// assignment may raise.
        /// </summary>
        private volatile bool userChangeCursor;
        /// <summary>
        /// Stored cursor position in bottom-axis units; SetCursorActive copies it back onto the
        /// tool when the tool is switched on.
        /// </summary>
        private double cursorPosition;
        /// <summary>
        /// When false, the CursorTool stays inactive and the line is drawn in
        /// OnAmplitudeHistogramAfterDraw instead; InitializeHistogram sets it to false, so a new
        /// control starts fixed.
        /// </summary>
        private bool cursorMovable = true;
        public event EventHandler<CursorMovedEventArgs> EvtCursorMoved;
        private System.ComponentModel.IContainer components = null;
        public double CursorPosition
        {
            get
            {
                return cursorPosition;
            }
            // Moves the cursor without raising EvtCursorMoved; the flag is set back to true
            // afterwards whatever it was before.
            set
            {
                userChangeCursor = false;
                cursorPosition = value;
                cursor.XValue = value;
                userChangeCursor = true;
            }
        }
        public string BottomAxisLabel
        {
            get { return histogramChart.Axes.Bottom.Title.Caption; }
            set { histogramChart.Axes.Bottom.Title.Caption = value; }
        }
        public string LeftAxisLabel
        {
            get { return histogramChart.Axes.Left.Title.Caption; }
            set { histogramChart.Axes.Left.Title.Caption = value; }
        }
        /// <summary>
        /// Width of each histogram bin in bottom-axis units; ComputeBins expects a positive value,
        /// because with zero or less its while loop never moves binLower past a value.
        /// </summary>
        public double BinWidth { get; set; }
        public TChartHistogram()
        {
            InitializeComponent();
            InitializeHistogram();
            userChangeCursor = true;
        }
        /// <summary>
        /// Builds the chart, series and cursor in code after InitializeComponent has created the
        /// tool strip, so it must run second.
        /// </summary>
        private void InitializeHistogram()
        {
            this.histogramChart = new Branelor.TChart.FastLine.TChartWithMutex();
            this.SuspendLayout();
            // histogramChart
            histogramChart.CurrentTheme = Steema.TeeChart.ThemeType.Excel;
            histogramSeries = new Steema.TeeChart.Styles.Histogram();
            histogramSeries.Color = System.Drawing.Color.Black;
            histogramChart.Series.Add(histogramSeries);
            histogramChart.MouseClick += OnAmplitudeHistogramClick;
            histogramChart.AfterDraw += OnAmplitudeHistogramAfterDraw;
            cursor = new CursorTool();
            histogramChart.Tools.Add(cursor);
            cursor.Active = false;
            cursor.Change += OnCursorChange;
            // Overrides the field initializer: the control starts with a fixed cursor until
            // SetCursorMovable(true) is called.
            cursorMovable = false;
            this.histogramChart.Dock = DockStyle.Fill;
            this.histogramChart.Panel.Gradient.Visible = false;
            this.histogramChart.Aspect.View3D = false;
            this.histogramChart.Walls.Visible = true;
            this.histogramChart.BackColor = System.Drawing.Color.White;
            this.histogramChart.Walls.Back.Gradient.Visible = false;
            this.histogramChart.Walls.Back.Transparent = false;
            this.histogramChart.Walls.Back.Color = System.Drawing.Color.White;
            this.histogramChart.Panel.Pen.Visible = false;
            this.histogramChart.Panel.Bevel.Inner = BevelStyles.None;
            this.histogramChart.Panel.Bevel.Outer = BevelStyles.None;
            this.histogramChart.Panel.Bevel.Width = 0;
            this.histogramChart.Panel.Color = System.Drawing.SystemColors.Control;
            this.histogramChart.Header.Text = "";
            this.histogramChart.Legend.Visible = false;
            histogramChart.Zoom.Direction = Steema.TeeChart.ZoomDirections.Both;
            //Axes
            this.histogramChart.Axes.Visible = true;
            this.histogramChart.Axes.Automatic = true;
            this.histogramChart.Axes.Bottom.Title.Caption = "";
            // Both axes use fixed ranges here; Draw later replaces them with the data range and
            // the highest bin count.
            this.histogramChart.Axes.Bottom.Automatic = false;
            this.histogramChart.Axes.Bottom.Minimum = 0;
            this.histogramChart.Axes.Bottom.Maximum = 5;
            this.histogramChart.Axes.Left.Title.Caption = "Count";
            this.histogramChart.Axes.Left.Automatic = false;
            this.histogramChart.Axes.Left.Minimum = 0;
            this.histogramChart.Axes.Left.Maximum = 10;
            // Re-adding the tool strip after the chart leaves the chart at index 0, so the strip
            // docks to the bottom first and the filling chart takes only the space that is left.
            this.Controls.Remove(this.toolStrip);
            this.Controls.Add(this.histogramChart);
            this.Controls.Add(this.toolStrip);
            this.ResumeLayout();
        }
        public void Clear()
        {
            histogramSeries.Clear();
        }
        private void OnAmplitudeHistogramAfterDraw(object sender, Graphics3D g)
		{
            // A fixed cursor has an inactive tool, which does not draw, so its line is painted
            // here with the tool's pen from the bottom of the left axis to its top.
            if (!cursorMovable)
            {
                g.Pen.Color = cursor.Pen.Color;
                g.Pen.Style = cursor.Pen.Style;
                g.Pen.Width = cursor.Pen.Width;
                // Converts the cursor's axis value to a pixel column on the current chart.
                int xp = histogramChart.Axes.Bottom.CalcXPosValue(cursor.XValue);
                g.Line(xp, histogramChart.Axes.Left.IStartPos, xp, histogramChart.Axes.Left.IEndPos);
            }
        }
        private void OnAmplitudeHistogramClick(object sender, MouseEventArgs e)
        {
            // Converts the clicked pixel to a bottom-axis value and moves both the stored position
            // and the tool; the flag stays true here, so this move can reach EvtCursorMoved.
            if (cursorMovable)
            {
                cursorPosition = histogramChart.Axes.Bottom.CalcPosPoint(e.X);
                cursor.XValue = cursorPosition;
            }
        }
        private void OnCursorChange(Object sender, CursorChangeEventArgs e)
        {
            // Passes on only changes of an active tool made outside the guarded assignments.
            if (!cursor.Active || !userChangeCursor) return;
            EvtCursorMoved?.Invoke(this, new CursorMovedEventArgs(e.XValue));
        }
        public void Draw(List<double> values)
        {
            // Chart updates must run on the UI thread, so calls from other threads are re-run
            // there through a blocking Invoke.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<List<double>>(this.Draw), values);
                return;
            }
            histogramSeries.Clear();
            // Returning on an empty list leaves the series empty and the axes unchanged, and it
            // keeps ComputeBins from reading sortedValues[0].
            if (values.Count == 0) return;
            Dictionary<double, int> bins = ComputeBins(values, BinWidth);
            foreach (var kvp in bins)
            {
                histogramSeries.Add(kvp.Key, kvp.Value);
            }
            // One count above the tallest bar keeps it below the top of the chart; the bottom axis
            // spans the raw values, not the bin edges.
            histogramChart.Axes.Left.Maximum = bins.Values.Max() + 1;
            histogramChart.Axes.Bottom.Minimum = values.Min();
            histogramChart.Axes.Bottom.Maximum = values.Max();
            histogramChart.Invalidate();
        }
        /// <summary>
        /// Returns counts keyed by bin centre, with keys in ascending order. Each bin covers
        /// [centre - w/2, centre + w/2). For example, with w = 2 and values {1.0, 3.0, 3.5}:
        /// binLower = ceil(0.5) * 2 = 2, 1.0 goes to centre 1, 3.0 moves binLower to 4 and goes to
        /// centre 3, and 3.5 also goes there, giving {1: 1, 3: 2}.
        /// </summary>
        private static Dictionary<double, int> ComputeBins(List<double> values, double binWidth)
        {
            // The sort works on a copy, so the caller's list keeps its order.
            List<double> sortedValues = new List<double>(values);
            sortedValues.Sort();
            // First upper edge: the smallest multiple of binWidth at or above the smallest value,
            // taken through an int.
            double binLower = ((int)Math.Ceiling(sortedValues[0] / binWidth) * binWidth);
            Dictionary<double, int> bins = new Dictionary<double, int>();
            // The first bin is created even when it stays empty. With w = 2 and a smallest value
            // of 2, binLower is 2, the value moves it on to 4, and centre 1 keeps a count of 0.
            bins[binLower - binWidth / 2] = 0;
            foreach (double val in sortedValues)
            {
                // Because the values are sorted, the only value that can fall below binLower is
                // one in the current bin.
                if (val < binLower)
                {
                    bins[binLower - binWidth / 2] += 1;
                }
                else
                {
                    // Each step past an edge adds a zero bin, so gaps between values appear as
                    // empty bars instead of missing keys.
                    while (val >= binLower)
                    {
                        binLower += binWidth;
                        bins[binLower - binWidth / 2] = 0;
                    }
                    bins[binLower - binWidth / 2] += 1;
                }
                
            }
            return bins;
        }
        public void SetCursorActive(bool active)
        {
            // True only when the tool goes from inactive to requested active, computed before
            // cursor.Active changes.
            bool activated = active && !cursor.Active;
            // The tool is switched on only for a movable cursor; a fixed cursor keeps it inactive
            // so that AfterDraw draws it.
            cursor.Active = active && cursorMovable;
            // Puts the tool back at the stored position without raising EvtCursorMoved. This also
            // runs when the cursor is not movable, which keeps the painted fixed line in step.
            if (activated)
            {
                userChangeCursor = false;
                cursor.XValue = cursorPosition;
                userChangeCursor = true;
            }
        }
        /// <summary>
        /// Invalidate makes the AfterDraw line appear or disappear at once.
        /// </summary>
        public void SetCursorMovable(bool movable)
        {
            cursorMovable = movable;
            SetCursorActive(movable);
            Invalidate();
        }
        private void OnToolStripButtonSaveClick(object sender, EventArgs e)
        {
            var dlg = new SaveFileDialog();
            string filter = "Data (*.csv)|*.csv";
            filter += "|Image (*.png)|*.png";
            filter += "|Image (*.bmp)|*.bmp";
            filter += "|Image (*.jpg)|*.jpg";
            dlg.Filter = filter;
            if (dlg.ShowDialog() == DialogResult.OK && dlg.FileName != "")
            {
                try
                {
                    // FilterIndex counts from 1 in the order of the filter string: 1 is CSV, and 2
                    // to 4 are PNG, BMP and JPEG.
                    switch (dlg.FilterIndex)
                    {
                        case 2:
                            {
                                GetImage(FastLine.enImageFormat.Png).Save(dlg.FileName);
                                break;
                            }
                        case 3:
                            {
                                GetImage(FastLine.enImageFormat.Bmp).Save(dlg.FileName);
                                break;
                            }
                        case 4:
                            {
                                GetImage(FastLine.enImageFormat.Jpeg).Save(dlg.FileName);
                                break;
                            }
                        case 1:
                            {
                                // The file is overwritten and written as UTF-8 with the text
                                // GetData builds.
                                var textDataFile = new System.IO.StreamWriter(dlg.FileName, false, Encoding.UTF8);
                                textDataFile.Write(GetData());
                                textDataFile.Flush();
                                textDataFile.Close();
                                break;
                            }
                    }
                }
                catch (Exception ex)
                {
                    // Any export or write error is shown to the user instead of propagating.
                    MessageBox.Show(ex.Message, "Save", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Export the result as an image in the stream
        /// </summary>
        /// <param name="stream">Stream to hold image</param>
        /// <param name="format">Image format</param>
        /// <param name="width">Width of image</param>
        /// <param name="height">Height of image</param>
        public void ExportToStream(System.IO.Stream stream, FastLine.enImageFormat format, int width, int height)
        {
            // Sets the export size before each save; PDF is supported here although the save
            // dialog does not offer it.
            switch (format)
            {
                case FastLine.enImageFormat.Bmp:
                    {
                        histogramChart.Export.Image.Bitmap.Width = width;
                        histogramChart.Export.Image.Bitmap.Height = height;
                        histogramChart.Export.Image.Bitmap.Save(stream);
                        break;
                    }
                case FastLine.enImageFormat.Jpeg:
                    {
                        histogramChart.Export.Image.JPEG.Width = width;
                        histogramChart.Export.Image.JPEG.Height = height;
                        histogramChart.Export.Image.JPEG.Save(stream);
                        break;
                    }
                case FastLine.enImageFormat.Pdf:
                    {
                        histogramChart.Export.Image.PDF.Width = width;
                        histogramChart.Export.Image.PDF.Height = height;
                        histogramChart.Export.Image.PDF.Save(stream);
                        break;
                    }
                case FastLine.enImageFormat.Png:
                    {
                        histogramChart.Export.Image.PNG.Width = width;
                        histogramChart.Export.Image.PNG.Height = height;
                        histogramChart.Export.Image.PNG.Save(stream);
                        break;
                    }
                default:
                    {
                        throw new ArgumentException("Unknown format");
                    }
            }
        }
        /// <summary>
        /// Renders at the chart's current pixel size into memory and decodes that stream into an
        /// Image.
        /// </summary>
        public Image GetImage(FastLine.enImageFormat format)
        {
            var stream = new System.IO.MemoryStream();
            this.ExportToStream(stream, format, this.histogramChart.Width, this.histogramChart.Height);
            return Image.FromStream(stream);
        }
        /// <summary>
        /// Builds CSV text in memory with two header lines, a line of column names, then one x,y
        /// row per bar, with numbers rounded to two decimals in invariant culture. Lines end with a
        /// bare newline.
        /// </summary>
        public string GetData()
        {
            string sResult = "";
            System.IO.MemoryStream memStream = new System.IO.MemoryStream();
            System.IO.StreamWriter sw = new System.IO.StreamWriter(memStream);
            string header = "Axon Conduction Velocity Histogram.\n";
            // BinWidth is formatted with the current culture, unlike the data rows.
            header += "Bin width = " + BinWidth.ToString() + " m/s\n";
            sw.Write(header);
            string sNames = "";
            int iMaxLenght = 0;
            foreach (Steema.TeeChart.Styles.Series item in histogramChart.Chart.Series)
            {
                if (item.Visible)
                {
                    if (sNames != "") sNames += ",";
                    // Both column names come from the axis titles, not from the series.
                    sNames += histogramChart.Axes.Bottom.Title.Caption + "," + histogramChart.Axes.Left.Title.Caption + " ";
                    if (item.XValues.Count > iMaxLenght) iMaxLenght = item.XValues.Count;
                }
            }
            sw.Write(sNames);
            //value
            for (int i = 0; i < iMaxLenght; i++)
            {
                sw.Write("\n");
                bool first = true;
                foreach (Steema.TeeChart.Styles.Series line in histogramChart.Chart.Series)
                {
                    if (!first) sw.Write(",");
                    // A series shorter than the longest visible one leaves empty cells but keeps
                    // its commas, so the columns stay aligned.
                    if (line.XValues.Count > i)
                    {
                        double num = Math.Round(line.XValues[i], 2, MidpointRounding.AwayFromZero);
                        sw.Write(num.ToString(CultureInfo.InvariantCulture));
                    }
                    sw.Write(",");
                    if (line.YValues.Count > i)
                    {
                        double num = Math.Round(line.YValues[i], 2, MidpointRounding.AwayFromZero);
                        sw.Write(num.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    first = false;
                }
            }
            sw.Flush();
            System.IO.StreamReader sr = new System.IO.StreamReader(memStream);
            // The stream is rewound after the flush so that the reader starts at the first byte
            // written.
            memStream.Position = 0;
            sResult = sr.ReadToEnd();
            sw.Close();
            sr.Close();
            return sResult;
        }
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonSave = new System.Windows.Forms.ToolStripButton();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // toolStrip
            this.toolStrip.BackColor = System.Drawing.SystemColors.Control;
            this.toolStrip.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonSave});
            this.toolStrip.Location = new System.Drawing.Point(0, 195);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(388, 31);
            this.toolStrip.TabIndex = 0;
            this.toolStrip.Text = "toolStrip1";
            // toolStripButtonSave
            this.toolStripButtonSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonSave.Image = global::Branelor.CMOS.NetworkExplorer.Properties.Resources.CMOS_MEA_Control_save;
            this.toolStripButtonSave.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.toolStripButtonSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonSave.Name = "toolStripButtonSave";
            this.toolStripButtonSave.Size = new System.Drawing.Size(28, 28);
            this.toolStripButtonSave.Text = "toolStripButton1";
            this.toolStripButtonSave.Click += new System.EventHandler(this.OnToolStripButtonSaveClick);
            // TChartHistogram
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolStrip);
            this.Name = "TChartHistogram";
            this.Size = new System.Drawing.Size(388, 226);
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        } 
		#endregion
	}
	/// <summary>
	/// Carries the bottom-axis value of the cursor after a change that OnCursorChange lets through.
	/// </summary>
	public class CursorMovedEventArgs : EventArgs
    {
		public CursorMovedEventArgs(double cursorPosition)
        {
            this.CursorPosition = cursorPosition;
        }
        public double CursorPosition { get; set; }
    }
}
