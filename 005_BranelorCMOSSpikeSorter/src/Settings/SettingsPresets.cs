/*
 * Two fixed preset tables let a caller set several related sorter parameters in one step and
 * recognise when the current settings match a preset. Each preset writes its values into a
 * SettingsSpikeSorterCollection with Apply and tests for an exact match with IsPresetOf. RoiPreset
 * touches only the ROI detection section, while SorterPreset spans the general sorter section and
 * the post-processing noise-rejection fields.
 */
using System.Collections.Generic;

namespace Branelor.CMOS.SpikeSorter.Settings
{
    internal static class SettingsPresets
    {
        #region DetectNewSpikesParameters

        /// <summary>
        ///     These are the different presets for the possible peak detection
        ///     functions.
        /// </summary>
        public static List<RoiPreset> RoiDetectionPresets = new List<RoiPreset>
        {
            new RoiPreset(0, 1),
            new RoiPreset(1, 0.8m),
            new RoiPreset(2, 0.7m),
            new RoiPreset(3, 0.6m),
            new RoiPreset(4, 0.5m)
        };

        /// <summary>
        /// Pairs an event rate with a rejection threshold for ROI detection; the table above holds
        /// five of them, the first with rate 0 and threshold 1.
        /// </summary>
        public class RoiPreset
        {
            public RoiPreset(decimal eventsPerSec, decimal rejectionThreshold)
            {
                EventsPerSec = eventsPerSec;
                RejectionThreshold = rejectionThreshold;
            }

            public decimal EventsPerSec { get; set; }
            public decimal RejectionThreshold { get; set; }

            /// <summary>
            /// Uses exact decimal equality, so a threshold edited to 0.81 matches no preset, while
            /// 0.80m still matches 0.8m.
            /// </summary>
            public bool IsPresetOf(SettingsSpikeSorterCollection settings)
            {
                return EventsPerSec == settings.RoiDetection.EventsPerSec &&
                       RejectionThreshold == settings.RoiDetection.RejectThreshold;
            }

            public void Apply(SettingsSpikeSorterCollection settings)
            {
                settings.RoiDetection.EventsPerSec = EventsPerSec;
                settings.RoiDetection.RejectThreshold = RejectionThreshold;
            }
        }

        #endregion

        #region PostProcessingParameters

        /// <summary>
        ///     These are the historic presets for the noise rejection parameters
        /// </summary>
        public static List<SorterPreset> SpikeSorterPreset = new List<SorterPreset>
        {
            new SorterPreset(7, 10, 0, 0, false),
            new SorterPreset(7, 1.0m, 0.05m, 0, false),
            new SorterPreset(5, 0.5m, 0.1m, 1, true),
            new SorterPreset(5, 0.5m, 0.15m, 5, true),
            new SorterPreset(3, 0.3m, 0.2m, 5, true)
        };

        /// <summary>
        /// Bundles the units-per-ROI lower bound with the noise-rejection values that Apply and
        /// IsPresetOf read and write together.
        /// </summary>
        public class SorterPreset
        {
            public SorterPreset(int lowerBound, decimal maxRstd, decimal minSkewness, int minPeaks, bool enableMinPeaks)
            {
                LowerBound = lowerBound;
                MaxRSTD = maxRstd;
                MinSkewness = minSkewness;
                MinPeaks = minPeaks;
                EnableMinPeaks = enableMinPeaks;
            }

            public int LowerBound { get; set; }
            public decimal MaxRSTD { get; set; }
            public decimal MinSkewness { get; set; }
            public int MinPeaks { get; set; }
            public bool EnableMinPeaks { get; set; }

            /// <summary>
            /// MinPeaks counts only when the min-peaks criterion is on. For example, the first
            /// table entry (7, 10, 0, 0, false) matches any settings with lower bound 7, max RSTD
            /// 10, skewness 0 and the flag off, whatever their min peaks per second.
            /// </summary>
            public bool IsPresetOf(SettingsSpikeSorterCollection settings)
            {
                return LowerBound == settings.SorterGeneral.UnitsPerRoiLowerBound
                       && MaxRSTD == settings.PostProcessing.NoiseRejectionMaxRSTD
                       && MinSkewness == settings.PostProcessing.NoiseRejectionMinAbsoluteSkewness
                       && EnableMinPeaks == settings.PostProcessing.NoiseRejectionEnableMinPeaksCriterion
                       && (!EnableMinPeaks || MinPeaks == settings.PostProcessing.NoiseRejectionMinPeaksPerSecond);
            }

            /// <summary>
            /// Writes MinPeaks even when EnableMinPeaks is false, so applying either of the first
            /// two presets also sets the stored rate to 0.
            /// </summary>
            public void Apply(SettingsSpikeSorterCollection settings)
            {
                settings.SorterGeneral.UnitsPerRoiLowerBound = LowerBound;
                settings.PostProcessing.NoiseRejectionMaxRSTD = MaxRSTD;
                settings.PostProcessing.NoiseRejectionMinAbsoluteSkewness = MinSkewness;
                settings.PostProcessing.NoiseRejectionEnableMinPeaksCriterion = EnableMinPeaks;
                settings.PostProcessing.NoiseRejectionMinPeaksPerSecond = MinPeaks;
            }
        }

        #endregion
    }
}
