using System.Runtime.CompilerServices;

// The sorter client (011) sorts with the tool's own chip-area table.
[assembly: InternalsVisibleTo("Branelor.CMOS.SpikeSorterClient")]
