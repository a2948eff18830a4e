/*
 * Runs the web update check against a local update server that offers given versions with update
 * levels. It checks which versions count as newer, how levels combine, what download address is
 * built, and that an address with no listener fails.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Branelor.WebUpdate;
using UpdateServerStandIn;
using Xunit;

namespace CMOSMEATools.Tests
{
    public class WebUpdateTests
    {
        /// <summary>
        /// Port 0 makes the system choose a free port; stopping the listener leaves that port
        /// unused.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static WebUpdateSettings Settings(string address)
        {
            // Builds settings that point at the given server address and always show the dialog.
            return new WebUpdateSettings(SoftwareName.enSoftwareName.CMOS_MEA_Tools) { ServerAddress = address, DialogStyle = WebUpdateSettings.enDialogStyle.Always };
        }

        [Fact]
        public async Task CheckForUpdateFindsNewerVersionsOnTheServerOfTheSetting()
        {
            // The server offers 1.1 as Critical and 1.2 as Optional.
            using (UpdateServer server = new UpdateServer(FreePort(), new[] { Tuple.Create(new Version(1, 1, 0, 0), "Critical"), Tuple.Create(new Version(1, 2, 0, 0), "Optional") }))
            {
                server.Start();
                UpdateInfo info = await new WebUpdate(Settings(server.Address), "1.0.0.0", true).CheckForUpdate();
                Assert.True(info.HasNewerVersion());
                Assert.Equal(new Version(1, 2, 0, 0), info.NewestVersion.Version);
                // A critical version stays critical when a later optional one follows it.
                Assert.Equal(VersionInfo.enUpdateLevel.Critical, info.GetHighestUpdateLevel());
                // The download address joins the server address, files/, and a setup name carrying
                // the version.
                Assert.Equal(server.Address + "files/CMOS_MEA_Tools_Setup_1.2.0.0.exe", info.NewestVersion.DownloadUri.ToString());

                // Only versions above the running one count.
                info = await new WebUpdate(Settings(server.Address), "1.1.0.0", false).CheckForUpdate();
                Assert.Equal(VersionInfo.enUpdateLevel.Optional, info.GetHighestUpdateLevel());
                info = await new WebUpdate(Settings(server.Address), "1.2.0.0", false).CheckForUpdate();
                Assert.False(info.HasNewerVersion());
            }
        }

        [Fact]
        public async Task CheckFailsWhenNoServerAnswersAndDefaultsToThisMachine()
        {
            Assert.Equal("http://127.0.0.1:8765/", new WebUpdateSettings(SoftwareName.enSoftwareName.CMOS_MEA_Tools).ServerAddress);
            // The port was just released with nothing listening on it, so the request fails with
            // WebException.
            await Assert.ThrowsAsync<WebException>(() => new WebUpdate(Settings("http://127.0.0.1:" + FreePort() + "/"), "1.0.0.0", false).CheckForUpdate());
        }
    }
}
