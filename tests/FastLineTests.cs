/*
 * Checks a line chart and a multi-channel trace view in three tests. The first exports the chart
 * as an in-memory PNG before and after adding samples and compares the two images pixel by pixel.
 * The second sets a cursor from another thread while this thread pumps messages, then checks which
 * thread the cursor's change event ran on. The third simulates a click on the trace canvas and
 * checks which channel the click event reports.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Branelor.MeaTrace;
using Branelor.TChart.FastLine;
using Xunit;

namespace CMOSMEATools.Tests
{
    public class FastLineTests
    {
        /// <summary>
        /// Exports at 400 x 300, the exact size that the pixel loops below walk over.
        /// </summary>
        private static Bitmap Render(FastLine chart)
        {
            var stream = new MemoryStream();
            chart.ExportImage(stream, FastLine.enImageFormat.Png, 400, 300);
            return new Bitmap(stream);
        }

        [Fact]
        public void SamplesAreDrawnWhereTheirValuesLie()
        {
            var chart = new FastLine(0, FastLine.enStyle.Line) { LegendVisible = false };
            chart.Settings.Tick = 1000;
            chart.SetXAxisMinimum(0);
            // At a tick of 1000, the 100 samples cover 100 × 1000 = 100000, so they fill the X
            // span from 0 exactly.
            chart.XSpan(100000);
            chart.SetYAxisMinMax(-10, 10);
            chart.Traces.AddTrace();
            // Rendered before any data is added, so any pixel that differs afterwards comes from
            // the samples.
            Bitmap empty = Render(chart);

            // 100 samples of 5000 nV = 5 µV: a line at a quarter of the plot height from the top.
            chart.AddDataConverted(0, 0, Enumerable.Repeat(5000L, 100).ToArray());
            Bitmap drawn = Render(chart);

            int changed = 0, upper = 0;
            for (int x = 0; x < 400; x++)
                for (int y = 0; y < 300; y++)
                    if (empty.GetPixel(x, y) != drawn.GetPixel(x, y))
                    {
                        changed++;
                        // Row 150 splits the image into halves. A line at a quarter of the height
                        // lies near row 75, so every changed pixel should count as upper.
                        upper += y < 150 ? 1 : 0;
                    }
            Assert.True(changed > 200, "changed pixels: " + changed);
            Assert.Equal(changed, upper);
        }

        [Fact]
        public void CursorMovedFromAWorkerThreadMovesOnTheChartsThread()
        {
            var chart = new FastLine(0, FastLine.enStyle.Line);
            // Reading Handle creates the window here, so invokes aimed at the chart from other
            // threads have a thread to run on.
            var window = chart.Handle;   // made on this thread, which pumps its messages below
            chart.Cursors.AddCursor(1, CursorTool.enCursorStyle.Vertical, DashStyle.Solid);
            int movedOn = 0;
            // Records the id of the thread on which the chart's cursor tool raises Change.
            chart.Chart.Tools.OfType<Steema.TeeChart.Tools.CursorTool>().Single().Change += (s, e) => movedOn = Thread.CurrentThread.ManagedThreadId;

            // LongRunning asks for a dedicated thread, so the cursor call runs off the test
            // thread.
            Task move = Task.Factory.StartNew(() => chart.Cursors.SetCursorX(1, 5000), TaskCreationOptions.LongRunning);
            // Waits in 10 ms slices and pumps messages in between. A plain Wait would keep this
            // thread from running a call handed to the chart's thread, and the task could not
            // finish.
            while (!move.Wait(10))
                Application.DoEvents();

            Assert.Equal(Thread.CurrentThread.ManagedThreadId, movedOn);
        }

        [Fact]
        public void ClickOnACellReportsItsChannel()
        {
            var traces = new MeaTraces { Size = new Size(200, 100), ToolStripVisible = false };
            traces.SetGridLayout(2, 1, 1, 0);
            traces.AddChannel(7, "A1", 0, 0);
            traces.AddChannel(9, "B1", 1, 0);
            MeaTraces.ChannelClickedEventArgs clicked = null;
            traces.EvtChannelClicked += (s, e) => clicked = e;

            // The first child control is the canvas, and the click goes straight to it.
            Control canvas = traces.Controls[0];
            // Calls the protected OnMouseClick through reflection, so the click handling runs
            // without a real mouse. At three quarters of the width, the click falls into the right
            // half, where channel 9 was added at position 1, 0.
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(canvas, new object[] { new MouseEventArgs(MouseButtons.Left, 1, canvas.Width * 3 / 4, canvas.Height / 2, 0) });

            Assert.Equal(9, clicked.ChannelID);
            Assert.Equal(MeaTraces.enState.Left, clicked.State);
        }
    }
}
