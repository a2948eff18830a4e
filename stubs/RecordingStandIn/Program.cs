// Stand-in for the recording program: writes a synthetic raw data file (see Recording).
using System;
using System.Globalization;
using System.Linq;

namespace RecordingStandIn
{
    /// <summary>
    /// Command line: RecordingStandIn FILE [SECONDS] writes a synthetic recording to FILE.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Writes the file and prints what was simulated.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.Error.WriteLine("usage: RecordingStandIn FILE [SECONDS]");
                return 2;
            }
            var options = new RecordingOptions();
            if (args.Length == 2)
            {
                options.Duration = (long)(double.Parse(args[1], CultureInfo.InvariantCulture) * 1000000);
            }
            var truth = Recording.Write(args[0], options);
            Console.WriteLine("Wrote {0}: {1} s, tick {2} µs, {3} ROIs, {4} events",
                args[0], truth.Duration / 1e6, truth.Tick, truth.Rois.Count, truth.Events.Count);
            foreach (var cell in truth.Cells)
            {
                Console.WriteLine("  cell {0} ({1}) at column {2}, row {3}: {4} spikes on sensors {5}",
                    cell.ID, cell.Shape, cell.Column, cell.Row, cell.FiringTimes.Count, string.Join(" ", cell.Amplitudes.Keys));
            }
            return 0;
        }
    }
}
