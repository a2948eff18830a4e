/*
 * Sorts a list of spatial ROIs by sharing one work queue between local worker tasks and remote
 * sorting clients, then merges the results and removes redundant units. RunSorting fills the queue
 * and starts up to NumSortingThreads local tasks, each of which chains to the next queued ROI when
 * it finishes. Meanwhile the client manager's events hand further ROIs to clients, requeue work
 * from clients that disconnect, and collect client results. Handlers and tasks take items under a
 * lock on the queue. Local and client completions both increment finishedCount, and once the queue
 * is empty and that count reaches the ROI count, a manual reset event releases RunSorting to run
 * redundancy removal and prune the cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using MathNet.Numerics.Providers.LinearAlgebra;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.SpikeSorter.Caching;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SpikeSorter.MatlabPorts;

namespace Branelor.CMOS.SpikeSorter.Distributed
{
    public class DistributedSorterControl : SorterControl, IDisposable
    {
        private readonly SorterClientManager clientManager;

        /// <summary>
        /// Pending work as (index into the rois list, ROI). Local tasks and client request handlers
        /// both take from it and lock on this queue object.
        /// </summary>
        private Queue<Tuple<int, SpatialRoi>> roiQueue;
        /// <summary>
        /// Blocks RunSorting until every ROI is finished or sorting is cancelled. It is created
        /// once and Reset at the start of each run.
        /// </summary>
        private ManualResetEvent waitForQueueFinished;
        /// <summary>
        /// Collects units from local and remote sorting. A concurrent bag is used because client
        /// callbacks and local tasks add to it at the same time.
        /// </summary>
        private ConcurrentBag<NeuronUnit> units;
        /// <summary>
        /// Latest task for each local worker slot, keyed by slot number 0 to NumSortingThreads-1.
        /// </summary>
        private Dictionary<int, Task> sortingTasks;
        /// <summary>
        /// Finished ROIs from both sources, incremented with Interlocked. Completion is detected
        /// when it equals numRois.
        /// </summary>
        private int finishedCount;
        private IProgress<int> progressHandler;
        private int numRois;

        /// <summary>
        /// Upper bound on sensor × sample values per transfer chunk, used to size the chunks in
        /// OnClientSendNextRoi.
        /// </summary>
        private const int maxDataPerPacket = 134217728;

        public DistributedSorterControl(SorterClientManager clientManager, IDataSource dataSource, SettingsCMOSMea meaSettings, int numSortingThreads) 
            : base(dataSource, meaSettings, numSortingThreads)
        {
            this.clientManager = clientManager;
            // These handlers stay attached until Finish detaches them.
            this.clientManager.EvtClientRequestNextRoi += OnClientSendNextRoi;
            this.clientManager.EvtClientFinishedRoi += OnClientRoiFinished;
            this.clientManager.EvtClientDisconnected += OnClientDisconnected;
            this.clientManager.EvtConnectionError += OnConnectionError;

            waitForQueueFinished = new ManualResetEvent(false);
        }

        private void OnConnectionError(object sender, SorterClientManager.ErrorEventArgs e)
        {
            WriteGlobalLogEntry(e.Message);
        }

        /// <summary>
        /// Puts every job still registered on the disconnected client back into the queue under its
        /// original index. A local task or another client then picks it up, and the result keeps
        /// its position.
        /// </summary>
        private void OnClientDisconnected(object sender, SorterClientManager.ClientConnectionEventArgs e)
        {
            lock (roiQueue)
            {
                foreach (var job in e.SortingClient.Jobs)
                {
                    roiQueue.Enqueue(new Tuple<int, SpatialRoi>(job.Value.RoiIndex, job.Value.Roi));
                    WriteLogEntry(job.Value.RoiIndex, "Analysis pending because client disconnected", LogEventArgs.enActionType.Error);
                    SignalRoiCancelled(job.Value.RoiIndex, e.SortingClient.Hostname);
                }
            }
        }

        /// <summary>
        /// Runs when a client asks for work. Data is read and sent while the queue lock is held, so
        /// concurrent requests cannot hand out the same ROI.
        /// </summary>
        private void OnClientSendNextRoi(object sender, SorterClientManager.NextRoiEventArgs e)
        {
            lock (roiQueue)
            {
                if (roiQueue.Count > 0)
                {
                    // Null means even the smallest queued ROI is too large for a client. It stays
                    // queued, where a local task can take it.
                    var roiEntry = GetNextClientRoi();
                    if (roiEntry == null)
                        return;

                    var index = roiEntry.Item1;
                    var roi = roiEntry.Item2;

                    var comm = e.SortingClient.Communicator;

                    if (e.SendData == true)
                    {
                        // The job is registered before its data goes out, so a disconnect during
                        // the transfer requeues it.
                        e.SortingClient.AddJob(index, roi);
                        var frame = roi.GetMinimalFrameAroundRoi();
                        var roiSize = frame.Width * frame.Height;
                        // Chunk length in time is the number of samples that keeps sensors ×
                        // samples within maxDataPerPacket, multiplied by the tick. A 64×64 frame
                        // has 4096 sensors, so integer division gives 134217728 / 4096 = 32768
                        // samples, or 32768 × Tick, which is then capped by MaxBatchDuration.
                        var dur = (maxDataPerPacket / roiSize) * DataSource.SourceInfo.Tick;
                        dur = Math.Min(dur, MaxBatchDuration);

                        // If one chunk covers the whole recording, the ROI is sent in a single
                        // transfer.
                        if (dur >= DataSource.SourceInfo.Duration)
                        {
                            var data = GetRoiData(roi);
                            comm.AnalyzeRoiData(index, roi, new RoiData(data));
                        }
                        else
                        {
                            // Sends consecutive windows from–to. With duration 25 and chunk length
                            // 10, the windows are 0–10, 10–20 and 20–25, and only the last is
                            // flagged final because its end equals the duration.
                            long from = 0;
                            while (from < DataSource.SourceInfo.Duration)
                            {
                                var to = Math.Min(from + dur, DataSource.SourceInfo.Duration);
                                var data = GetRoiData(roi, from, to);
                                comm.AnalyzeRoiDataPartial(index, roi, new RoiData(data), to == DataSource.SourceInfo.Duration);
                                from += dur;
                            }
                        }

                        WriteLogEntry(index, "Started processing on Client " + e.SortingClient.Hostname, LogEventArgs.enActionType.Info);
                        SignalRoiStarted(index, e.SortingClient.Hostname);
                    }
                }
                else if (finishedCount == numRois)
                {
                    waitForQueueFinished.Set();
                }
            }
        }

        /// <summary>
        /// Picks the queued ROI with the fewest sensors. It returns null when that ROI's sensor
        /// count × NSamp reaches 2^31 values; the long cast keeps the product from overflowing
        /// before the comparison.
        /// </summary>
        Tuple<int, SpatialRoi> GetNextClientRoi()
        {
            var minSensorCount = roiQueue.Min(x => x.Item2.GetSensors().Count);
            if ((long)minSensorCount * DataSource.SourceInfo.NSamp >= Math.Pow(2, 31))
                return null;

            var smallestRoi = roiQueue.FirstOrDefault(x => x.Item2.SensorCount == minSensorCount);
            if (smallestRoi != null)
            {

                // Rotates the queue until the chosen entry comes off. For [A, B, C] with B chosen,
                // A is dequeued and re-enqueued to give [B, C, A], then B is removed, leaving [C,
                // A].
                var item = roiQueue.Dequeue();
                while (!item.Equals(smallestRoi))
                {
                    roiQueue.Enqueue(item);
                    item = roiQueue.Dequeue();
                }
            }
            return smallestRoi;
        }

        /// <summary>
        /// Handles a client's result: it adds the units and moves them to the cache one at a time,
        /// unregisters the job, logs, and counts the ROI as finished. As an async void handler, it
        /// returns to the event raiser at its first await that does not complete at once.
        /// </summary>
        private async void OnClientRoiFinished(object sender, SorterClientManager.RoiFinishedEventArgs e)
        {
            foreach (var unit in e.Result.Units)
            {
                units.Add(unit);
                await TransferUnitToCache(unit);
            }
            e.SortingClient.Jobs.Remove(e.RoiIndex);
            var message = $"client {e.SortingClient.Hostname} finished ROI {e.RoiIndex}:\r\n";
            message += $"\t\tnumber of units: {e.Result.Units.Count}";
            WriteLogEntry(e.RoiIndex, message, LogEventArgs.enActionType.Info);
            SignalRoiFinished(e.RoiIndex, e.Result, e.SortingClient.Hostname);
            Interlocked.Increment(ref finishedCount);
            // Integer percentage: 3 of 8 ROIs gives 300 / 8 = 37. The guard avoids dividing by
            // zero.
            if (numRois > 0)
                progressHandler?.Report((finishedCount * 100) / numRois);
        }

        /// <summary>
        /// Blocks until every ROI has been sorted locally or by a client, or until cancellation. It
        /// returns the units that survive redundancy removal, ordered by ROI index and then ID, or
        /// an empty list if cancelled.
        /// </summary>
        public override List<NeuronUnit> RunSorting(List<SpatialRoi> rois, DataCache cache, CancellationToken cancellationToken, IProgress<int> progress)
        {
            this.cache = cache;

            //drain the unit bag:
            ClearUnitBag();

            numRois = rois.Count;

            units = new ConcurrentBag<NeuronUnit>();
            roiQueue = new Queue<Tuple<int, SpatialRoi>>();
            sortingTasks = new Dictionary<int, Task>();
            progressHandler = progress;
            finishedCount = 0;

            // Returns before anything waits on the event, because with no ROIs nothing would ever
            // set it.
            if (rois.Count == 0)
                return new List<NeuronUnit>();

            //LOCAL JOBS

            for (var i = 0; i < rois.Count; i++)
            {
                // The index i travels with the ROI, so results and log entries refer to its
                // position in rois.
                roiQueue.Enqueue(new Tuple<int, SpatialRoi>(i, rois[i]));
            }

            // Clears a signal left from an earlier run; otherwise WaitOne below would return at
            // once.
            waitForQueueFinished.Reset();
            // OnCancel empties the queue, cancels the clients and releases the wait below.
            var registeredCancellationCallback = cancellationToken.Register(OnCancel);

            for (var i = 0; i < NumSortingThreads; i++)
            {
                lock (roiQueue)
                {
                    if (roiQueue.Count > 0)
                    {
                        var nextEntry = roiQueue.Dequeue();
                        // id copies i, so each continuation chain keeps its own slot number rather
                        // than the loop variable's final value.
                        var id = i;
                        // The continuation moves this slot on to the next ROI. With NotOnCanceled
                        // it is skipped when the task ends cancelled, which ends that slot's
                        // chain.
                        var roiTask = Task.Run(async () =>
                        {
                            await ProcessRoiAndStoreResults(nextEntry.Item1, nextEntry.Item2, units, cancellationToken);
                        }, cancellationToken).ContinueWith(t=>
                        {
                            StartNextLocalTask(id, cancellationToken);
                        }, TaskContinuationOptions.NotOnCanceled);
                        sortingTasks[i] = roiTask;
                    }
                }
            }

            if (cancellationToken.IsCancellationRequested)
            {
                WriteGlobalLogEntry("Sorting cancelled!");
                registeredCancellationCallback.Dispose();
                return new List<NeuronUnit>();
            }

            // Clients start only after the local slots are busy, and from here on both draw from
            // the same queue.
            clientManager.Start(cancellationToken);

            //RUNS UNTIL ALL ROIS HAVE BEEN PROCESSED
            waitForQueueFinished.WaitOne();

            // Clients are stopped before the cancellation check, so they shut down on both paths.
            clientManager.Stop();
            if (cancellationToken.IsCancellationRequested)
            {
                WriteGlobalLogEntry("Sorting cancelled!");
                registeredCancellationCallback.Dispose();
                return new List<NeuronUnit>();
            }

            // Frees linear-algebra provider resources and compacts the large object heap once
            // before redundancy removal runs over the full unit set.
            LinearAlgebraControl.Provider.FreeResources();
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();

            //REDUNDANCY REMOVAL:

            WriteGlobalLogEntry("Starting redundancy removal...");
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            var unitsAfterRedundancyRemoval = new List<NeuronUnit>();
            // Units reach redundancy removal grouped by sensor and, within each sensor, ordered by
            // kurtosis.
            var orderedUnits = units.OrderBy(x => x.SensorID).ThenBy(y => y.Kurtosis).ToList();
            try
            {
                //redundancy removal also parallelized
                var rrTask = RedundancyRemoval.RemoveRedundantUnits(orderedUnits, NumSortingThreads, cancellationToken);
                rrTask.Wait();
                var result = rrTask.Result;
                if (result.HasError)
                {
                    WriteGlobalLogEntry("ERROR running redundancy removal:");
                    WriteGlobalLogEntry(result.ErrorMessage);
                    WriteGlobalLogEntry("Redundant units not removed!");
                    // On an error result, every unit is returned unpruned and the cache is left
                    // untouched.
                    return orderedUnits;
                }
                unitsAfterRedundancyRemoval = result.UnitsAfterRedundancyRemoval;
            }
            catch (Exception ex)
            {
                // Wait wraps failures in an AggregateException, so the loop walks to the innermost
                // exception and logs only its message.
                var message = ex.Message;
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    message = ex.Message;
                }
                WriteGlobalLogEntry($"ERROR running redundancy removal: {message}");
                WriteGlobalLogEntry("Redundant units not removed!");
                registeredCancellationCallback.Dispose();
                return orderedUnits;
            }

            sw.Stop();
            WriteGlobalLogEntry($"...finished in {sw.ElapsedMilliseconds} ms");
            WriteGlobalLogEntry($"Removed {units.Count - unitsAfterRedundancyRemoval.Count} redundant units");
            WriteGlobalLogEntry($"Total unit count after redundancy removal: {unitsAfterRedundancyRemoval.Count}");

            var sortedUnitIDs = unitsAfterRedundancyRemoval.Select(x => x.ID).ToList();

            // Units dropped as redundant are also removed from the cache.
            foreach(var u in units.Where(x=> sortedUnitIDs.Contains(x.ID) == false))
            {
                RemoveUnitFromCache(u);
            }

            unitsAfterRedundancyRemoval = unitsAfterRedundancyRemoval
                .OrderBy(x => x.RoiIndex)
                .ThenBy(y => y.ID).ToList();

            registeredCancellationCallback.Dispose();

            return unitsAfterRedundancyRemoval;
        }

        /// <summary>
        /// Cancellation callback. Emptying the queue stops new ROIs going to local slots or
        /// clients, and setting the event releases RunSorting so it reaches its cancellation check.
        /// </summary>
        private void OnCancel()
        {
            lock (roiQueue)
                roiQueue.Clear();
            clientManager.Cancel();
            waitForQueueFinished.Set();
        }

        /// <summary>
        /// Runs after a local task finishes without being cancelled. It counts that ROI, reports
        /// progress, and then either signals completion or starts the next queued ROI in the same
        /// slot. If the queue is empty while other ROIs are still running, the slot simply ends;
        /// completion is signalled later by another local completion or by a client request.
        /// </summary>
        private void StartNextLocalTask(int id, CancellationToken token)
        {
            Interlocked.Increment(ref finishedCount);
            if (numRois > 0)
                progressHandler?.Report((finishedCount * 100) / numRois);
            if ((roiQueue.Count == 0) && (finishedCount == numRois))
            {
                waitForQueueFinished.Set();
                return;
            }

            lock (roiQueue)
            {
                if (roiQueue.Count > 0)
                {
                    var nextEntry = roiQueue.Dequeue();

                    sortingTasks[id] = Task.Run(async () =>
                    {
                        await ProcessRoiAndStoreResults(nextEntry.Item1, nextEntry.Item2, units, token);
                    }, token).ContinueWith((t) =>
                    {
                        StartNextLocalTask(id, token);
                    }, TaskContinuationOptions.NotOnCanceled);
                }
            }
        }

        /// <summary>
        /// Detaches the four handlers added in the constructor, then releases the wait event and
        /// drains the unit bag.
        /// </summary>
        public override void Finish()
        {
            base.Finish();
            clientManager.EvtClientRequestNextRoi -= OnClientSendNextRoi;
            clientManager.EvtClientFinishedRoi -= OnClientRoiFinished;
            clientManager.EvtClientDisconnected -= OnClientDisconnected;
            clientManager.EvtConnectionError -= OnConnectionError;
            Dispose();
        }

        public void Dispose()
        {
            waitForQueueFinished?.Dispose();
            ClearUnitBag();
        }

        /// <summary>
        /// units is null until RunSorting first runs, hence the null check. TryTake removes one
        /// item per pass until the bag is empty.
        /// </summary>
        private void ClearUnitBag()
        {
            while (units != null && units.Count > 0)
                units.TryTake(out _);
        }
    }
}
