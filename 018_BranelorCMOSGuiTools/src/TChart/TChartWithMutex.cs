using System.Threading;

namespace Branelor.TChart.FastLine
{
    /// <summary>
    /// A TeeChart whose owner holds <see cref="PaintRemoveMutex"/> from BeforeDraw to AfterDraw, so that code
    /// changing the series or tools waits while the chart is drawn.
    /// </summary>
    public class TChartWithMutex : Steema.TeeChart.TChart
    {
        /// <summary>
        /// The mutex held while drawing.
        /// </summary>
        public Mutex PaintRemoveMutex { get; set; } = new Mutex();
    }
}
