using System;
using System.Configuration;

namespace Branelor.WebUpdate
{
    /// <summary>
    /// Where and how a program checks for updates. The update server's address comes from the
    /// application setting "WebUpdateServer" (the program's .config file, appSettings), by default
    /// http://127.0.0.1:8765/. The server answers GET updates/&lt;software name&gt;.xml with the
    /// version document that <see cref="UpdateInfo.Parse"/> reads.
    /// </summary>
    public class WebUpdateSettings
    {
        /// <summary>
        /// Name of the application setting holding the update server's address.
        /// </summary>
        public const string ServerAddressSetting = "WebUpdateServer";

        /// <summary>
        /// Address used when the application setting is missing.
        /// </summary>
        public const string DefaultServerAddress = "http://127.0.0.1:8765/";

        /// <summary>
        /// When <see cref="WebUpdate.ShowDialogWithCheckResult"/> shows its dialog.
        /// </summary>
        public enum enDialogStyle
        {
            /// <summary>Always, also to say that the program is up to date.</summary>
            Always,
            /// <summary>Only when a newer version exists.</summary>
            WhenUpdateAvailable,
        }

        /// <summary>
        /// Creates the settings of a program, reading the server address from the application settings.
        /// </summary>
        public WebUpdateSettings(SoftwareName.enSoftwareName software)
        {
            Software = software;
            string address = ConfigurationManager.AppSettings[ServerAddressSetting];
            ServerAddress = string.IsNullOrWhiteSpace(address) ? DefaultServerAddress : address.Trim();
        }

        /// <summary>
        /// The program whose versions are checked.
        /// </summary>
        public SoftwareName.enSoftwareName Software { get; }

        /// <summary>
        /// When the result dialog is shown.
        /// </summary>
        public enDialogStyle DialogStyle { get; set; } = enDialogStyle.WhenUpdateAvailable;

        /// <summary>
        /// Base address of the update server, e.g. "http://127.0.0.1:8765/".
        /// </summary>
        public string ServerAddress { get; set; }

        /// <summary>
        /// How long to wait for the server, in ms.
        /// </summary>
        public int Timeout { get; set; } = 5000;

        /// <summary>
        /// Address of the program's version document.
        /// </summary>
        public Uri VersionDocumentUri
        {
            get { return new Uri(new Uri(ServerAddress.EndsWith("/") ? ServerAddress : ServerAddress + "/"), "updates/" + Software + ".xml"); }
        }
    }
}
