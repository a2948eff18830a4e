using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("CMOS-MEA-Tools")]
[assembly: AssemblyProduct("CMOS-MEA-Tools")]
[assembly: ComVisible(false)]
// The version the update check compares with the update server's newest version.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("CMOSMEATools.Tests")]
