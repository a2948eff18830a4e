using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Branelor.CMOS.Base;
using Branelor.CMOS.SpikeSorter;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using RecordingStandIn;
using Reader = Branelor.CMOS.FileIO.Reader;
using Xunit;

namespace CMOSMEATools.Tests
{
    public class SpikeSorterTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "SpikeSorterTests_" + Guid.NewGuid().ToString("N"));
        private readonly Reader reader = new Reader();

        public SpikeSorterTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            reader.CloseFile();
            Directory.Delete(dir, true);
        }

        private static void Run(Func<Task> job)
        {
            Task.Run(job).GetAwaiter().GetResult();
        }

        [Fact]
        public void Explore()
        {
            var sw = Stopwatch.StartNew();
            string path = Path.Combine(dir, "rec.cmcr");
            var truth = Recording.Write(path, new RecordingOptions { Duration = 2000000 });
            Run(() => reader.OpenFile(path, true));
            var tool = new SpikeSorterTool("Spike Sorter");
            tool.InSensorData = reader.OutSensorData;
            tool.DataSource = new ReaderWrapper(reader, null, null);
            tool.ProcessingMode = enProcessingMode.FromResult;
            tool.On = true;
            tool.Settings.SorterGeneral.IcaFixedInitialization = true;
            tool.SetInterval(new AnalysisInfo.Interval { ID = 1, From = 0, To = truth.Duration });
            for (long t = 0; t < truth.Duration; t += 500000)
            {
                Run(() => reader.LoadSelectedSensorDataAsync(t, Math.Min(t + 500000, truth.Duration), CancellationToken.None));
                Run(() => tool.ProcessAsync(CancellationToken.None, null));
            }
            Console.WriteLine("process " + sw.ElapsedMilliseconds);
            Run(tool.MergeRois);
            foreach (var roi in tool.OutRoiData.Get())
            {
                Console.WriteLine("ROI " + roi.GetMinimalFrameAroundRoi() + " n=" + roi.SensorCount + " " + string.Join(" ", roi.GetSensors1Based().OrderBy(p => p.X).ThenBy(p => p.Y).Select(p => p.X + "/" + p.Y)));
            }
            Console.WriteLine("merge " + sw.ElapsedMilliseconds);
            Run(tool.RequestDataSourceUpdate);
            Run(() => tool.RunSpikeSorting(CancellationToken.None, null));
            Console.WriteLine("sort " + sw.ElapsedMilliseconds);
            foreach (var u in tool.OutSortedUnits.Get())
            {
                Console.WriteLine($"unit roi={u.RoiIndex} sensor={u.SensorID} col={u.Column} row={u.Row} n={u.Time.Count} snr={u.SNR:F1} t={string.Join(",", u.Time.Take(8))}");
            }
            foreach (var c in truth.Cells)
            {
                Console.WriteLine($"cell {c.ID} sensor={c.SensorID} col={c.Column} row={c.Row} n={c.FiringTimes.Count} t={string.Join(",", c.FiringTimes.Take(8))}");
            }
        }
    }
}
