// Stand-in for the update server (not part of this product): the command that runs it.
using System;
using System.Linq;
using System.Threading;

namespace UpdateServerStandIn
{
    /// <summary>
    /// Runs the stand-in update server until the process is stopped.
    /// Usage: UpdateServerStandIn.exe [port] [version[:level] ...], e.g. 8765 1.1.0.0:Recommended
    /// (the defaults); levels are Optional, Recommended and Critical.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the server.
        /// </summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            string[] versions = args.Length > 1 ? args.Skip(1).ToArray() : new[] { "1.1.0.0:Recommended" };
            using (UpdateServer server = new UpdateServer(port, versions.Select(v =>
            {
                string[] parts = v.Split(':');
                return Tuple.Create(Version.Parse(parts[0]), parts.Length > 1 ? parts[1] : "Optional");
            })))
            {
                server.Start();
                Console.WriteLine("Update server stand-in listening at " + server.Address + " with versions " + string.Join(", ", versions));
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
