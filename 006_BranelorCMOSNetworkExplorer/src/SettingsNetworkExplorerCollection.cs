using Branelor.CMOS.Base;
using Branelor.CMOS.GuiTools;
using Branelor.CMOS.Tools;

namespace Branelor.CMOS.NetworkExplorer
{
    /// <summary>
    /// Holds all sub-settings of the Network Explorer application.
    /// </summary>
    public class SettingsNetworkExplorerCollection
    {
        /// <summary>
        /// Gets or sets the Network Explorer Settings.
        /// </summary>
        public SettingsNetworkExplorer NetworkExplorer { get; set; }

        /// <summary>
        /// Gets or sets the STA Creator Settings.
        /// </summary>
        public SettingsStaCreator StaCreator{get; set; }

        /// <summary>
        /// Gets or sets the Footprint Map Creator Settings.
        /// </summary>
        public SettingsMapCreator MapCreatorFootprint { get; set; }

        /// <summary>
        /// Gets or sets the StaMovie Map Creator Settings.
        /// </summary>
        public SettingsMapCreator MapCreatorStaMovie { get; set; }

        /// <summary>
        /// Gets or sets the Video Creator Settings.
        /// </summary>
        public SettingsVideoCreator VideoCreator { get; set; }

        /// <summary>
        /// Gets or sets the Footprint Analyzer Settings.
        /// </summary>
        public SettingsFootprintAnalyzer FootprintAnalyzer { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsNetworkExplorerCollection" /> class.
        /// </summary>
        public SettingsNetworkExplorerCollection()
        {
            // Each name passed here is the key the sub-setting is constructed with; the two map
            // creators share a type and differ only by this name.
            this.NetworkExplorer = new SettingsNetworkExplorer("SettingsNetworkExplorer");
            this.StaCreator = new SettingsStaCreator("SettingsStaCreator");
            this.MapCreatorFootprint = new SettingsMapCreator("SettingsMapCreatorSpike");
            this.MapCreatorStaMovie = new SettingsMapCreator("SettingsMapCreatorSta");
            this.VideoCreator = new SettingsVideoCreator("SettingsVideoControl");
            this.FootprintAnalyzer = new SettingsFootprintAnalyzer("SettingsFootprintAnalyzer");
        }

        /// <summary>
        /// Copies the specified new settings.
        /// </summary>
        /// <param name="newSettings">The new settings.</param>
        public void Copy(SettingsNetworkExplorerCollection newSettings)
        {
            // Copies into the existing sub-setting objects rather than replacing them, so
            // references held elsewhere keep seeing the new values; a null newSettings or null
            // member throws.
            this.NetworkExplorer.Copy(newSettings.NetworkExplorer);
            this.StaCreator.Copy(newSettings.StaCreator);
            this.MapCreatorFootprint.Copy(newSettings.MapCreatorFootprint);
            this.MapCreatorStaMovie.Copy(newSettings.MapCreatorStaMovie);
            this.VideoCreator.Copy(newSettings.VideoCreator);
            this.FootprintAnalyzer.Copy(newSettings.FootprintAnalyzer);
        }

        /// <summary>
        /// Compares all settings.
        /// </summary>
        /// <param name="obj">The other settings.</param>
        /// <returns><c>true</c> if all settings are equal; <c>false</c> otherwise.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact type check, so an instance of a derived type never compares equal to this one.
            if (obj.GetType() != typeof(SettingsNetworkExplorerCollection))
                return false;
            return Equals((SettingsNetworkExplorerCollection)obj);
        }

        /// <summary>
        /// Compares all settings.
        /// </summary>
        /// <param name="other">The other settings.</param>
        /// <returns><c>true</c> if all settings are equal; <c>false</c> otherwise.</returns>
        private bool Equals(SettingsNetworkExplorerCollection other)
        {
            // Equal only when all six sub-settings are equal; a null member on this side throws
            // instead of returning false.
            return NetworkExplorer.Equals(other.NetworkExplorer) &&
                   StaCreator.Equals(other.StaCreator) &&
                   MapCreatorFootprint.Equals(other.MapCreatorFootprint) &&
                   MapCreatorStaMovie.Equals(other.MapCreatorStaMovie) &&
                   VideoCreator.Equals(other.VideoCreator) &&
                   FootprintAnalyzer.Equals(other.FootprintAnalyzer);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            // Combines the six sub-setting hashes with multiply-by-397 and XOR so the order of
            // members matters; a null member contributes 0, and overflow wraps silently in the
            // default unchecked context.
            int hashCode = (this.NetworkExplorer != null ? this.NetworkExplorer.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (this.StaCreator != null ? this.StaCreator.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (this.MapCreatorFootprint != null ? this.MapCreatorFootprint.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (this.MapCreatorStaMovie != null ? this.MapCreatorStaMovie.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (this.VideoCreator != null ? this.VideoCreator.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (this.FootprintAnalyzer != null ? this.FootprintAnalyzer.GetHashCode() : 0);
            return hashCode;
        }
    }
}
