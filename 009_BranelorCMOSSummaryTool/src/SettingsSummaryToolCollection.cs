/*
 * Bundles the three settings objects that the settings control edits together: summary tool, spike
 * detector and map creator. The constructor creates each one with default values. Copy then
 * updates them in place, and Equals and GetHashCode combine all three members.
 */
using Branelor.CMOS.Tools;
using Branelor.CMOS.GuiTools;

namespace Branelor.CMOS.SummaryTool
{
    /// <summary />
    public class SettingsSummaryToolCollection
    {
        /// <summary />
        public SettingsSummaryTool SummaryToolSettings { get; set; }

        /// <summary />
        public SettingsSpikeDetector SpikeDetectorSettings { get; set; }

        /// <summary />
        public SettingsMapCreator MapCreatorSettings { get; set; }

        /// <summary />
        public SettingsSummaryToolCollection()
        {
            // Each member starts as a new object, so a fresh collection never holds null settings.
            SummaryToolSettings = new SettingsSummaryTool("SettingsSummaryTool");
            SpikeDetectorSettings = new SettingsSpikeDetector("SettingsSpikeDetector");
            MapCreatorSettings = new SettingsMapCreator("SettingsMapCreator");
        }

        /// <summary />
        /// <param name="newSettings"></param>
        public void Copy(SettingsSummaryToolCollection newSettings)
        {
            // Values are copied into the existing objects instead of replacing references, so a
            // control that received them through SetSettings keeps editing the same instances. Its
            // displayed values change only on the next SetSettings call.
            SummaryToolSettings.Copy(newSettings.SummaryToolSettings);
            SpikeDetectorSettings.Copy(newSettings.SpikeDetectorSettings);
            MapCreatorSettings.Copy(newSettings.MapCreatorSettings);
        }

        /// <summary />
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != typeof(SettingsSummaryToolCollection))
            {
                return false;
            }
            return Equals((SettingsSummaryToolCollection)obj);
        }

        /// <summary />
        /// <param name="other"></param>
        /// <returns></returns>
        private bool Equals(SettingsSummaryToolCollection other)
        {
            // The static object.Equals treats two null members as equal and one null member as
            // unequal before calling the member's own Equals.
            return Equals(SummaryToolSettings, other.SummaryToolSettings) &&
                   Equals(SpikeDetectorSettings, other.SpikeDetectorSettings) &&
                   Equals(MapCreatorSettings, other.MapCreatorSettings);
        }

        /// <summary />
        /// <returns></returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Null members hash as 0, matching the null handling in Equals.
                int hashCode = (SummaryToolSettings != null ? SummaryToolSettings.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (SpikeDetectorSettings != null ? SpikeDetectorSettings.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (MapCreatorSettings != null ? MapCreatorSettings.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
