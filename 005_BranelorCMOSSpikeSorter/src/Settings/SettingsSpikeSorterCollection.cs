using Branelor.CMOS.Base;
using Branelor.Hdf5.FileIO;

namespace Branelor.CMOS.SpikeSorter.Settings
{
    /// <summary>
    /// Aggregates all available algorithm settings that can be changed in the SpikeSorter tool.
    /// </summary>
    public class SettingsSpikeSorterCollection
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsSpikeSorterCollection"/> class.
        /// </summary>
        public SettingsSpikeSorterCollection()
        {
            // All six members are created here and never reassigned, so Equals and GetHashCode see
            // them non-null unless a constructor leaves one unset.
            SpikeSorter = new SettingsSpikeSorter("SettingsSpikeSorter");
            RoiDetection = new SettingsRoiDetection("SettingsRoiDetection");
            SorterComputing = new SettingsSorterComputing("SettingsSorterComputing");
            SorterGeneral = new SettingsSorterGeneral("SettingsSorterGeneral");
            PeakDetection = new SettingsPeakDetection("SettingsPeakDetection");
            PostProcessing  = new SettingsPostProcessing("SettingsPostProcessing");

        }

        /// <summary>
        /// Gets the process settings
        /// </summary>
        /// <value>
        /// The SettingsSpikeSorter settings object.
        /// </value>
        public SettingsSpikeSorter SpikeSorter { get; }

        /// <summary>
        /// Gets the roi detection settings
        /// </summary>
        /// <value>
        /// The SettingsRoiDetection settings object.
        /// </value>
        public SettingsRoiDetection RoiDetection { get; }

        /// <summary>
        /// Gets the sorter computing settings
        /// </summary>
        /// <value>
        /// The SettingsSorterComputing settings object.
        /// </value>
        public SettingsSorterComputing SorterComputing { get; }

        /// <summary>
        /// Gets the sorter general settings.
        /// </summary>
        /// <value>
        /// The SettingsSorterGeneral settings object.
        /// </value>
        public SettingsSorterGeneral SorterGeneral { get; }

        /// <summary>
        /// Gets the peak detection settings.
        /// </summary>
        /// <value>
        /// The SettingsPeakDetection settings object.
        /// </value>
        public SettingsPeakDetection PeakDetection { get; }

        /// <summary>
        /// Gets the post processing settings.
        /// </summary>
        /// <value>
        /// The SettingsPostProcessing settings object.
        /// </value>
        public SettingsPostProcessing PostProcessing { get; }

        /// <summary>
        /// Copies all parameters from newSettings.
        /// </summary>
        /// <param name="newSettings">   The new settings.</param>
        public void Copy(SettingsSpikeSorterCollection newSettings)
        {
            // Copies into the existing objects rather than replacing them, so references held
            // elsewhere stay valid and each member raises its own reset notification.
            SpikeSorter.Copy(newSettings.SpikeSorter);
            RoiDetection.Copy(newSettings.RoiDetection);
            SorterComputing.Copy(newSettings.SorterComputing);
            SorterGeneral.Copy(newSettings.SorterGeneral);
            PeakDetection.Copy(newSettings.PeakDetection);
            PostProcessing.Copy(newSettings.PostProcessing);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(SettingsSpikeSorterCollection)) return false;
            return Equals((SettingsSpikeSorterCollection)obj);
        }

        private bool Equals(SettingsSpikeSorterCollection other)
        {
            // Static object.Equals tolerates nulls and falls through to each member's overridden
            // Equals.
            return Equals(SpikeSorter, other.SpikeSorter)
                && Equals(RoiDetection, other.RoiDetection)
                && Equals(SorterComputing, other.SorterComputing)
                && Equals(SorterGeneral, other.SorterGeneral)
                && Equals(PeakDetection, other.PeakDetection)
                && Equals(PostProcessing, other.PostProcessing);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The null checks mirror Equals so both treat a missing member the same way.
                int hashCode = (SpikeSorter != null ? SpikeSorter.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (RoiDetection != null ? RoiDetection.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SorterComputing != null ? SorterComputing.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SorterGeneral != null ? SorterGeneral.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (PeakDetection != null ? PeakDetection.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (PostProcessing != null ? PostProcessing.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
