using System;
using System.IO;

namespace Branelor.Tools.SetupDefinitions
{
    /// <summary>
    /// Where an installed program keeps its per-user files.
    /// </summary>
    public static class SetupPaths
    {
        /// <summary>
        /// The per-user settings folder of a program: its name under the user's application data
        /// folder. The folder is not created.
        /// </summary>
        /// <param name="programName">Name of the program, e.g. "CMOS-MEA-Tools".</param>
        public static string UserSettingsFolder(string programName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), programName);
        }
    }
}
