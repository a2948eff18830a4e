using System;
using System.IO;
using System.Windows.Forms;

namespace Branelor.CMOS.SpikeSorterClient
{
    /// <summary>
    /// Starts the spike sorter client: reads its settings (the file given as first argument, or
    /// SpikeSorterClientSettings.xml in the application settings folder, written with the
    /// defaults if missing) and shows the client's window while it serves the host.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            string file = args.Length > 0 ? args[0]
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZenraDex", "CMOS-MEA-Tools", "SpikeSorterClientSettings.xml");
            var settings = new ApplicationSettings();
            if (File.Exists(file))
            {
                settings.Read(file);
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
                settings.Write(file);
            }

            MathNet.Numerics.Control.UseBestProviders();
            Application.EnableVisualStyles();
            Application.Run(new ClientForm(new SorterClient(settings), file));
        }
    }
}
