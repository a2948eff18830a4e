using System.Windows.Forms;
using Branelor.CMOS.Base;

namespace Branelor.CMOS.SpikeSorter.ResultsView
{
    /// <summary>
    /// A plot of the spike cut-outs of one unit, peaks above the detection threshold drawn apart
    /// from those below it.
    /// </summary>
    public interface IWaveformPlotControl
    {
        /// <summary>
        /// The control that shows the plot.
        /// </summary>
        Control Control { get; }

        /// <summary>
        /// Sets the unit to show; its cut-outs are prepared in the background.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <param name="upsampledTick">Tick of the cut-out samples (µs).</param>
        void Initialize(NeuronUnit unit, long upsampledTick);

        /// <summary>
        /// Draws the cut-outs of the unit.
        /// </summary>
        void DrawWaveforms();

        /// <summary>
        /// Redraws the cut-outs after the unit's threshold changed which peaks are included.
        /// </summary>
        void UpdateWaveforms();
    }
}
