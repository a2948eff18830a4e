using System.Runtime.CompilerServices;

// The tests start the client in-process with its settings.
[assembly: InternalsVisibleTo("CMOSMEATools.Tests")]
