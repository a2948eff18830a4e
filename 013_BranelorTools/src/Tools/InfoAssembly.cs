using System.Reflection;

namespace Branelor.Tools
{
    /// <summary>
    /// Information about the running program.
    /// </summary>
    public static class InfoAssembly
    {
        /// <summary>
        /// Version of the program's entry assembly, e.g. "1.4.2.0".
        /// </summary>
        public static string Version
        {
            get
            {
                Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return assembly.GetName().Version.ToString();
            }
        }
    }
}
