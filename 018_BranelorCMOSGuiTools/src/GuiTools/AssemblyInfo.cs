using System.Runtime.CompilerServices;

// The tests place the mouse on sensors through MeaField's internal geometry.
[assembly: InternalsVisibleTo("CMOSMEATools.Tests")]
