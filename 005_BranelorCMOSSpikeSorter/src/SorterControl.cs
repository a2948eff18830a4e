/*
 * Sorts spikes region by region: for each spatial ROI it reads the ROI's sensor data, separates it
 * into source components, finds peaks in each component to build neuron units, locates those
 * units, and moves their signals into the shared data cache. RunSorting hands each ROI to
 * ProcessRoiAndStoreResults, either in a loop or through Parallel.For. That method uses ProcessRoi
 * to read the whole recording at once, or ProcessRoiBatched when the recording is longer than
 * MaxBatchDuration. The batched path reads the data twice: the first pass fits an incremental PCA,
 * the second projects each batch before ICA. RunSorting must set the cache field before any unit
 * signal is moved into the cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Providers.Common.Mkl;
using MathNet.Numerics.Providers.LinearAlgebra;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.CMOS.SpikeSorter.Caching;
using Branelor.CMOS.SpikeSorter.DataTypes;
using Branelor.CMOS.SpikeSorter.DummyFileIO;
using Branelor.CMOS.SpikeSorter.MatlabPorts;
using Branelor.CMOS.SpikeSorter.Settings;
using Branelor.CMOS.SpikeSorter.Utils;
using Branelor.DataStream;
using Branelor.MathTools.Analysis.PCA;
using Branelor.MathTools.Clustering;
using Branelor.MathTools.MathNetHelpers;
using Branelor.MathTools.PeakDetection;
using Branelor.MathTools.SignalProcessing;
using Branelor.Tools;
using Convert = Branelor.Tools.Convert;

namespace Branelor.CMOS.SpikeSorter
{
  public class SorterControl
    : ISorterControl
  {
    /// <summary>
    /// Event data for ROI start and cancel events; the Signal methods fill ClientName with
    /// "Localhost" unless a caller passes another name.
    /// </summary>
    public class RoiProcessingEventArgs
      : EventArgs
    {
      public RoiProcessingEventArgs(int roiIndex, string clientName)
      {
        RoiIndex = roiIndex;
        ClientName = clientName;
      }

      public int RoiIndex
      {
        get;
        set;
      }

      public string ClientName
      {
        get;
        set;
      }
    }

    /// <summary>
    /// Result is null when the ROI was cancelled or the batched path stopped on an error.
    /// </summary>
    public class RoiProcessingFinishedEventArgs
      : RoiProcessingEventArgs
    {
      public RoiProcessingFinishedEventArgs(int roiIndex, string clientName, RoiSortingResult result)
        : base(roiIndex, clientName)
      {
        Result = result;
      }

      public RoiSortingResult Result
      {
        get;
        set;
      }
    }

    /// <summary>
    /// Context passed to SpikeTimeIdentification.GetSpikeUnit; DetectPeaks reuses one instance per
    /// ROI and overwrites Unmixing for each component.
    /// </summary>
    public class ProjectionInfo
    {
      public int RoiIndex
      {
        get;
        set;
      }

      public SpatialRoi Roi
      {
        get;
        set;
      }

      public List<int> RoiChannels
      {
        get;
        set;
      }

      /// <summary>
      ///   Channel id -> unmixing coefficients per embedding lag
      /// </summary>
      public Dictionary<int, double[]> Unmixing
      {
        get;
        set;
      }

      public int IcaIterations
      {
        get;
        set;
      }

      public bool IcaConverged
      {
        get;
        set;
      }
    }

    private readonly SettingsCMOSMea meaSettings;
    /// <summary>
    /// Source sampling tick, read once in the constructor; UpsampleToNewTick always resamples from
    /// this value, even if DataSource is replaced later.
    /// </summary>
    private long tick;
    /// <summary>
    /// Set by each RunSorting call and null until then, so the cache helpers below depend on
    /// RunSorting having run first.
    /// </summary>
    protected Branelor.CMOS.SpikeSorter.Caching.DataCache cache;

    /// <summary>
    /// Sets the defaults: ICA-based ROI processing, exponential GMM amplitude clustering, 20 s
    /// batches, an upsampling tick of 10 and a peak threshold of 3 times the noise.
    /// </summary>
    public SorterControl(IDataSource dataSource,
      SettingsCMOSMea meaSettings,
      int numSortingThreads)
    {
      this.meaSettings = meaSettings;
      DataSource = dataSource;

      tick = DataSource.SourceInfo.Tick;
      RoiProcessing = new RoiProcessingIca(DataSource.SourceInfo);
      SpikeTimeIdentification = new SpikeTimeIdentification();
      SpikeTimeIdentification.AmplitudeClustering = new ExponentialGMMClustering();
      // Uses the same time units as SourceInfo.Duration and Tick: ProcessRoiAndStoreResults
      // compares it with Duration, and ProcessRoiBatched divides it by Tick.
      MaxBatchDuration = Convert.Time("20 s");
      UpsamplingTick = 10;
      PeakDetectorNoiseFactor = 3;
      RedundancyRemoval = new RedundancyRemoval(DataSource, meaSettings);
      NumSortingThreads = numSortingThreads;
    }

    /// <summary>
    /// A value above 1 selects the Parallel.For path in RunSorting; any other value processes the
    /// ROIs one after another.
    /// </summary>
    public int NumSortingThreads
    {
      get;
      set;
    }

    public IRoiProcessing RoiProcessing { get; set; }

    public SpikeTimeIdentification SpikeTimeIdentification { get; set; }

    public long MaxBatchDuration { get; set; }

    public long UpsamplingTick
    {
      get;
      set;
    }

    public double PeakDetectorNoiseFactor
    {
      get;
      set;
    }

    public RedundancyRemoval RedundancyRemoval { get; set; }

    public SettingsSorterGeneral.enOnlinePCAAlgorithm OnlinePcaAlgorithm { get; set; }

    public IDataSource DataSource { get; set; }

    public event EventHandler<LogEventArgs> EvtLogEntry;

    public event EventHandler<RoiProcessingEventArgs> EvtRoiStarted;

    public event EventHandler<RoiProcessingEventArgs> EvtRoiCancelled;

    public event EventHandler<RoiProcessingFinishedEventArgs> EvtRoiFinished;

    /// <summary>
    /// Copies the ROI list, so the indices used for events and units stay fixed for the whole run.
    /// After cancellation it returns the units collected so far instead of throwing.
    /// </summary>
    public virtual List<NeuronUnit> RunSorting(List<SpatialRoi> rois,
      DataCache cache, CancellationToken cancellationToken, IProgress<int> progressHandler)
    {
      this.cache = cache;

      var processingRois = new List<SpatialRoi>(rois);
      var units = new ConcurrentBag<NeuronUnit>();
      var numRoisFinished = 0;

      #region process one ROI after the other

      if (NumSortingThreads > 1)
      {
        var parallelOptions = new ParallelOptions();
        parallelOptions.MaxDegreeOfParallelism = NumSortingThreads;
        parallelOptions.CancellationToken = cancellationToken;

        try
        {
          // Each iteration blocks on its ROI task. Once the token is cancelled, Wait or
          // Parallel.For throws OperationCanceledException, which the empty catch below absorbs.
          Parallel.For(0, processingRois.Count, parallelOptions, roiIndex =>
          {
            ProcessRoiAndStoreResults(roiIndex, processingRois[roiIndex],
                units, cancellationToken).
              Wait(cancellationToken);

            // Interlocked is needed because iterations run at the same time. The count read for a
            // report may already include other threads' increments, so reports can arrive out of
            // order. With integer percent, 3 of 8 ROIs gives 37.
            Interlocked.Increment(ref numRoisFinished);
            if (progressHandler != null)
              progressHandler.Report((numRoisFinished * 100) / processingRois.Count);
          });
        }
        catch (OperationCanceledException) { }
      }
      else
      {
        try
        {
          for (int roiIndex = 0; roiIndex < processingRois.Count; roiIndex++)
          {
            ProcessRoiAndStoreResults(roiIndex, processingRois[roiIndex],
                units, cancellationToken).
              Wait(cancellationToken);
            // The sequential path checks for cancellation after each ROI and before counting it,
            // so an ROI that ran during cancellation is not reported as progress.
            if (cancellationToken.IsCancellationRequested)
              break;

            numRoisFinished++;
            if (progressHandler != null)
              progressHandler.Report((numRoisFinished * 100) / processingRois.Count);
          }
        }
        catch (OperationCanceledException) { }
      }

      #endregion

      // A ConcurrentBag has no defined order, so units are sorted by ROI index and then ID to give
      // a stable result.
      return
        (from lUnit in units
         orderby lUnit.RoiIndex, lUnit.ID
         select lUnit).ToList();
    }

    /// <summary>
    /// Raises the started event and runs one of the two paths. It adds the units to the shared bag,
    /// then always raises the finished event; the result is null if the ROI was cancelled.
    /// Exceptions other than TaskCanceledException propagate and skip the finished event.
    /// </summary>
    protected async Task ProcessRoiAndStoreResults(int roiIndex,
      SpatialRoi roi, ConcurrentBag<NeuronUnit> units, CancellationToken token)
    {
      SignalRoiStarted(roiIndex);

      RoiSortingResult roiResult = null;

      try
      {
        // Example: a 60 s recording with the default 20 s limit takes the batched path, while a
        // recording of exactly 20 s is read at once.
        if (DataSource.SourceInfo.Duration > MaxBatchDuration)
        {
          roiResult
            = await ProcessRoiBatched(roiIndex, roi, token);
        }
        else
        {
          roiResult
            = await ProcessRoi(roiIndex, roi, token);
        }


        if (roiResult != null)
          foreach (var u in roiResult.Units)
            units.Add(u);
      }
      catch (TaskCanceledException)
      {
      }

      // The provider is detected by its name; when it is MKL, MKL's buffers for the current thread
      // are freed after every ROI.
      if(LinearAlgebraControl.Provider.ToString().Contains("MKL"))
        MklProvider.ThreadFreeBuffers();
      SignalRoiFinished(roiIndex, roiResult);
    }

    /// <summary>
    /// Reads the ROI's minimal frame for the whole recording through a clone of the data source. It
    /// runs the configured ROI processing, then peak detection and unit location on the same raw
    /// block.
    /// </summary>
    private async Task<RoiSortingResult> ProcessRoi(int roiIndex,
      SpatialRoi roi, CancellationToken token)
    {
      if (token.IsCancellationRequested)
        throw new TaskCanceledException();

      var localDataSource = DataSource.Clone();
      var roiChannels = roi.GetChannelIDs(meaSettings);
      var frame = roi.GetMinimalFrameAroundRoi();

      var rawData = await localDataSource.ReadSensorDataAsync(frame);

      WriteLogEntry(roiIndex,
        "Analyzing ROI with " + roi.SensorCount + " sensors",
        LogEventArgs.enActionType.Info);

      var source = RunRoiProcessing(roiIndex, roiChannels, rawData, token);

      if (token.IsCancellationRequested)
        throw new TaskCanceledException();

      // Returns an empty result instead of null, so the caller adds no units but still reports a
      // non-null result.
      if (source.ComponentCount == 0)
        return new RoiSortingResult();

      var projectionInfo = new ProjectionInfo();
      projectionInfo.RoiIndex = roiIndex;
      projectionInfo.Roi = roi;
      projectionInfo.RoiChannels = roiChannels;
      projectionInfo.IcaIterations = (source as ICAAnalysisResult).NumIterations;
      projectionInfo.IcaConverged = (source as ICAAnalysisResult).HasConverged;

      var units = DetectPeaks(source, projectionInfo);

      return
        new RoiSortingResult(
          await ExtractUnitPositions(roiIndex, units, rawData)
        );
    }

    /// <summary>
    /// Two passes over the recording in MaxBatchDuration chunks keep memory bounded. Pass one fits
    /// an incremental PCA and pass two projects every batch onto the chosen components. ICA then
    /// runs on the stacked projections, and unit location reads the data again in batches.
    /// </summary>
    private async Task<RoiSortingResult> ProcessRoiBatched(int roiIndex, SpatialRoi roi, CancellationToken token)
    {
      if (token.IsCancellationRequested)
        throw new TaskCanceledException();

      var localDataSource = DataSource.Clone();
      var roiChannels = roi.GetChannelIDs(meaSettings);
      var frame = roi.GetMinimalFrameAroundRoi();

      WriteLogEntry(roiIndex,
        "Analyzing ROI with " + roi.SensorCount + " sensors",
        LogEventArgs.enActionType.Info);

      var stopwatch = new Stopwatch();

      stopwatch.Start();
      WriteLogEntry(roiIndex,"\tComputing PCA...", LogEventArgs.enActionType.PCA);
      var ipca = GetIncrementalPcaMethod();
      var embedding = (RoiProcessing as RoiProcessingIca).Embedding;
      // One reusable matrix sized for a full batch: rows are MaxBatchDuration / Tick, and columns
      // are channels times embedding lags (e.g. 4 channels × 3 lags = 12). It is passed by ref, so
      // EmbedData can replace it.
      var embeddedMatrix = Matrix<double>.Build.Dense(
        (int)(MaxBatchDuration / localDataSource.SourceInfo.Tick), roiChannels.Count * embedding);
      ipca.BeginBatch(roiChannels.Count * embedding);

      // The read buffer starts empty and is replaced by each read's data array, so later reads can
      // reuse it.
      double[] buffer = new double[0];

      // Example: Duration 50 and MaxBatchDuration 20 give batches from 0 to 20, 20 to 40 and 40 to
      // 50, because the end is clipped to Duration.
      for (long from = 0; from < localDataSource.SourceInfo.Duration; from += MaxBatchDuration)
      {
        if (token.IsCancellationRequested)
          throw new TaskCanceledException();

        // Any failure while reading or embedding a batch is logged and ends this ROI with a null
        // result, so no units are added for it.
        try
        {
          var rawData = await localDataSource.ReadSensorDataAsync(frame, from,
            Math.Min(from + MaxBatchDuration, localDataSource.SourceInfo.Duration),
            buffer);
          buffer = rawData.Data;

          RoiProcessingIca.EmbedData(roiChannels, rawData, localDataSource.SourceInfo.SensorFrame, embedding, ref embeddedMatrix);

          ipca.ComputeNextBatch(embeddedMatrix);
        }
        catch(Exception e)
        {
          Console.WriteLine(e.Message);
          WriteLogEntry(roiIndex, "ERROR: " + e.Message,
          LogEventArgs.enActionType.Error);
          return null;
        }
      }

      stopwatch.Stop();
      WriteLogEntry(roiIndex,
        "\t...finished in " + stopwatch.ElapsedMilliseconds + " ms",
        LogEventArgs.enActionType.Info);

      // EndBatch has to come after the last ComputeNextBatch and before the component estimate and
      // the projections use the fitted model.
      ipca.EndBatch();

      // Chooses how many PCA components to keep, bounded by RoiProcessing.UnitNumberBounds. That
      // count is the projection dimension and the ICA input size.
      int numNeurons = RoiProcessingIca.EstimateNumberOfNeurons(ipca, roi.SensorCount, RoiProcessing.UnitNumberBounds);

      stopwatch.Restart();
      WriteLogEntry(roiIndex, "\tPerforming PCA projection...", LogEventArgs.enActionType.PCAProjection);

      var transformed = new TallMatrix();
      // Rereads the same batches and projects each one, without centering, onto the first
      // numNeurons components. The rows are appended so that ICA sees the whole recording in
      // reduced form.
      for (long from = 0; from < localDataSource.SourceInfo.Duration; from += MaxBatchDuration)
      {
        try
        {
          if (token.IsCancellationRequested)
            throw new TaskCanceledException();

          var rawData = await localDataSource.ReadSensorDataAsync(frame, from,
            Math.Min(from + MaxBatchDuration, localDataSource.SourceInfo.Duration),
            buffer);
          buffer = rawData.Data;

          RoiProcessingIca.EmbedData(roiChannels, rawData, localDataSource.SourceInfo.SensorFrame, embedding, ref embeddedMatrix);
          var t = ipca.Transform(embeddedMatrix, enCenteringMethod.None ,numNeurons);

          transformed.Append(t);
        }
        catch (Exception e)
        {
          Console.WriteLine(e.Message);
          WriteLogEntry(roiIndex, "ERROR: " + e.Message,
          LogEventArgs.enActionType.Error);
          return null;
        }
      }

      stopwatch.Stop();
      GC.Collect();
      WriteLogEntry(roiIndex,
        "\t...finished in " + stopwatch.ElapsedMilliseconds + " ms",
        LogEventArgs.enActionType.Info);
      WriteLogEntry(roiIndex, "\tNumber of PCA components: " + numNeurons,
        LogEventArgs.enActionType.Info);

      stopwatch.Restart();
      WriteLogEntry(roiIndex, "Running ICA... ", LogEventArgs.enActionType.ICA);

      SourceRepresentation source;
      try
      {
        // Batched ICA needs both the fitted PCA model and the stacked projections; any exception
        // ends the ROI with a null result.
        source = (RoiProcessing as RoiProcessingIca).ProcessBatched(ipca, transformed, numNeurons, token);

      }
      catch(Exception ex)
      {
        Console.WriteLine(ex.Message);
        WriteLogEntry(roiIndex, "ERROR: " + ex.Message,
        LogEventArgs.enActionType.Error);
        return null;
      }
      stopwatch.Stop();

      if (token.IsCancellationRequested)
        throw new TaskCanceledException();

      string content = "\t...finished in " + stopwatch.ElapsedMilliseconds + " ms";
      if (source is ICAAnalysisResult)
      {
        content +=
          " after " + (source as ICAAnalysisResult).NumIterations + " iterations " +
            ((source as ICAAnalysisResult).HasConverged ? "" : " (no convergence!)") + Environment.NewLine;
        content +=
          "\t\testimated number of units: " + (source as ICAAnalysisResult).EstimatedNumNeurons + Environment.NewLine;
        content +=
          "\t\tnumber of sources removed (skewness): " + (source as ICAAnalysisResult).NumSourcesRejectedFromSkewness +
            Environment.NewLine;
        content +=
          "\t\tnumber of sources removed (peaks): " + (source as ICAAnalysisResult).NumSourcesRejectedFromNumPeaks;
      }
      WriteLogEntry(roiIndex, content, LogEventArgs.enActionType.UnitIdentification);

      if (source.ComponentCount == 0)
        return new RoiSortingResult();

      if (token.IsCancellationRequested)
        throw new TaskCanceledException();

      var projectionInfo = new ProjectionInfo();
      projectionInfo.RoiIndex = roiIndex;
      projectionInfo.Roi = roi;
      projectionInfo.RoiChannels = roiChannels;
      projectionInfo.IcaIterations = (source as ICAAnalysisResult).NumIterations;
      projectionInfo.IcaConverged = (source as ICAAnalysisResult).HasConverged;

      var units = DetectPeaks(source, projectionInfo);

      // The batched locator reads data itself through the cloned source in MaxBatchDuration
      // chunks, unlike ProcessRoi, which passes one raw block.
      return
        new RoiSortingResult(
            await ExtractUnitPositionsBatched(localDataSource, roiIndex, units)
        );
    }

    #region PCA & ICA computation

    /// <summary>
    /// EvdBased selects the covariance eigendecomposition variant; every other setting, including
    /// the default enum value, selects the SVD variant.
    /// </summary>
    private IIncrementalPCA GetIncrementalPcaMethod()
    {
      switch (OnlinePcaAlgorithm)
      {
        case SettingsSorterGeneral.enOnlinePCAAlgorithm.EvdBased:
          return new IncrementalPCAFromCovarianceEVD();
        default:
          return new IncrementalPCAFromSVD();
      }
    }

    /// <summary>
    /// Synchronous helpers: they block on the read and use the shared DataSource, not a clone.
    /// </summary>
    protected DataBlock<double> GetRoiData(SpatialRoi roi)
    {
      var t = DataSource.ReadSensorDataAsync(roi.GetMinimalFrameAroundRoi());
      t.Wait();
      return t.Result;
    }

    protected DataBlock<double> GetRoiData(SpatialRoi roi, long from, long to)
    {
      var t = DataSource.ReadSensorDataAsync(roi.GetMinimalFrameAroundRoi(), from, to);
      t.Wait();
      return t.Result;
    }

    /// <summary>
    /// Times and logs one non-batched ROI processing call; the detailed counts are logged only when
    /// the result is an ICAAnalysisResult.
    /// </summary>
    private SourceRepresentation RunRoiProcessing(int roiIndex,
      List<int> roiChannels, DataBlock<double> buffer, CancellationToken token)
    {
      WriteLogEntry(roiIndex, "Running ICA... ", LogEventArgs.enActionType.ICA);
      var stopwatch = new Stopwatch();
      stopwatch.Start();
      var source = RoiProcessing.Process(roiChannels, buffer, token);
      stopwatch.Stop();

      string content = "\t...finished in " + stopwatch.ElapsedMilliseconds + " ms";
      if (source is ICAAnalysisResult)
      {
        content +=
          " after " + (source as ICAAnalysisResult).NumIterations + " iterations " +
            ((source as ICAAnalysisResult).HasConverged ? "" : " (no convergence!)") + Environment.NewLine;
        content +=
          "\t\testimated number of units: " + (source as ICAAnalysisResult).EstimatedNumNeurons + Environment.NewLine;
        content +=
          "\t\tnumber of sources removed (skewness): " + (source as ICAAnalysisResult).NumSourcesRejectedFromSkewness +
            Environment.NewLine;
        content +=
          "\t\tnumber of sources removed (peaks): " + (source as ICAAnalysisResult).NumSourcesRejectedFromNumPeaks;
      }
      WriteLogEntry(roiIndex, content, LogEventArgs.enActionType.UnitIdentification);
      return source;
    }

    #endregion

    /// <summary>
    /// With no subscribers the entry is dropped silently.
    /// </summary>
    protected void WriteLogEntry(int roiIndex, string entry, LogEventArgs.enActionType actionType)
    {
      EvtLogEntry?.Invoke(this, new LogEventArgs(roiIndex, entry, actionType));
    }

    protected void WriteGlobalLogEntry(string entry)
    {
      EvtLogEntry?.Invoke(this, new LogEventArgs(entry));
    }

    #region Peak detection & unit matching

    /// <summary>
    /// For each component, the signal may be upsampled and its noise estimated by median absolute
    /// deviation, and the peak threshold is PeakDetectorNoiseFactor times that noise (noise 2 with
    /// factor 3 gives 6). Peaks are found on the negated signal so that negative spikes are
    /// detected, and their amplitudes are negated back. Components for which GetSpikeUnit returns
    /// null are dropped.
    /// </summary>
    private List<NeuronUnit> DetectPeaks(SourceRepresentation source, ProjectionInfo projectionInfo)
    {
      var stopwatch = new Stopwatch();
      stopwatch.Start();

      SpikeTimeIdentification.Tick = UpsamplingTick;

      FindPeaksPython pd = new FindPeaksPython();
      pd.Tick = UpsamplingTick;

      var units = new List<NeuronUnit>();

      for (int iProjection = 0; iProjection < source.ComponentCount; iProjection++)
      {
        var signal = source.SourceSignal[iProjection];
        // Upsamples only when the target tick differs from the source tick; otherwise the signal
        // is used as it is.
        if (UpsamplingTick != DataSource.SourceInfo.Tick)
          signal = UpsampleToNewTick(signal, UpsamplingTick);

        var noise = NoiseEstimate.MedianAbsoluteDeviation(signal);

        pd.MinPeakHeight = PeakDetectorNoiseFactor * noise;

        var peaks =
          pd.FindPeaks(signal.Negate()).
            Select(p => new Peak(p.TimeStamp, -p.Amplitude)).
            ToList();

        // Each component's demixing column becomes a per-channel map of lag coefficients for this
        // projection.
        projectionInfo.Unmixing = GetUnmixing(projectionInfo.RoiChannels, source.DemixingMatrix.Column(iProjection));

        var unit =
          SpikeTimeIdentification.GetSpikeUnit(signal, peaks, noise, projectionInfo, DataSource.SourceInfo.Tick);

        if (unit != null)
        {
          // The accepted unit keeps the signal that was searched for peaks, at UpsamplingTick,
          // possibly upsampled.
          unit.SourceSignal.Set(signal.ToArray(), UpsamplingTick);
          units.Add(unit);
        }
      }

      stopwatch.Stop();
      // Rejections are counted as components minus accepted units; e.g. 7 components and 5 units
      // log 2.
      WriteLogEntry(projectionInfo.RoiIndex,
                    "\t\tnumber of sources removed (RSTD): " + (source.ComponentCount - units.Count),
                    LogEventArgs.enActionType.Info);
      WriteLogEntry(projectionInfo.RoiIndex,
                    "\tDetected " + units.Count + " units in " + stopwatch.ElapsedMilliseconds + " ms",
                    LogEventArgs.enActionType.Info);
      return units;
    }

    /// <summary>
    /// The coefficient vector is ordered lag first and then channel, so channel i at lag j sits at
    /// index j * channels.Count + i. With 3 channels and 2 lags, the second channel gets indices 1
    /// and 4.
    /// </summary>
    private Dictionary<int, double[]> GetUnmixing(List<int> channels, Vector<double> coefficients)
    {
      var unmixing = new Dictionary<int, double[]>();
      for (int i = 0; i < channels.Count; ++i)
      {
        var of = new double[RoiProcessing.Embedding];
        for (int j = 0; j < RoiProcessing.Embedding; ++j)
          of[j] = coefficients[j * channels.Count + i];
        unmixing.Add(channels[i], of);
      }
      return unmixing;
    }

    /// <summary>
    /// Converts both ticks to int and resamples from the tick read at construction.
    /// </summary>
    private Vector<double> UpsampleToNewTick(Vector<double> signal, long newTick)
    {
      return Resampler.Resample(signal, (int)tick, (int)newTick);
    }

    /// <summary>
    /// Keeps only units whose position extraction reports OK, and moves each kept unit's signal
    /// into the cache before adding it.
    /// </summary>
    private async Task<List<NeuronUnit>> ExtractUnitPositions(int roiIndex, List<NeuronUnit> units, DataBlock<double> rawData)
    {
      var stopwatch = new Stopwatch();
      stopwatch.Start();

      var neuronUnits = new List<NeuronUnit>();
      foreach (var unit in units)
        if ((await UnitLocator.ExtractInformation(unit, rawData, meaSettings)).IsOK())
          if (unit != null)
          {
            await UpdateSourceSignalSource(unit);
            neuronUnits.Add(unit);
          }

      stopwatch.Stop();
      WriteLogEntry(roiIndex,
        "\tExtracted positions in " + stopwatch.ElapsedMilliseconds + " ms",
        LogEventArgs.enActionType.Info);

      return neuronUnits;
    }

    /// <summary>
    /// Reads the data and tick before swapping the source, because the new cache-backed source
    /// replaces the only reference to the old one. This relies on the cache set by RunSorting.
    /// </summary>
    protected virtual async Task UpdateSourceSignalSource(NeuronUnit unit)
    {
      var data = await unit.SourceSignal.GetAsync();
      var currentTick = unit.SourceSignal.Tick;
      unit.SourceSignal = new CacheSignalSource(cache, unit);
      unit.SourceSignal.Set(data, currentTick);
    }

    private async Task<List<NeuronUnit>> ExtractUnitPositionsBatched(IDataSource dataSource, int roiIndex, List<NeuronUnit> units)
    {
      var stopwatch = new Stopwatch();
      stopwatch.Start();

      var neuronUnits = new List<NeuronUnit>();
      foreach (var unit in units)
        if ((await UnitLocator.ExtractInformationBatched(unit,dataSource, MaxBatchDuration, meaSettings)).IsOK())
          if (unit != null)
          {
            await UpdateSourceSignalSource(unit);
            neuronUnits.Add(unit);
          }

      stopwatch.Stop();
      WriteLogEntry(roiIndex,
        "\tExtracted positions in " + stopwatch.ElapsedMilliseconds + " ms",
        LogEventArgs.enActionType.Info);

      return neuronUnits;
    }

    #endregion

    #region Remaining interface functions

    /// <summary>
    /// Relies on the cache set by RunSorting.
    /// </summary>
    protected void RemoveUnitFromCache(NeuronUnit unit)
    {
      cache.Remove(unit);
    }

    /// <summary>
    /// Same transfer as UpdateSourceSignalSource, but returns early for units that are already
    /// cache-backed, so repeated calls do not copy the data again.
    /// </summary>
    protected async Task TransferUnitToCache(NeuronUnit unit)
    {
      if (unit.SourceSignal as CacheSignalSource != null)
        return;

      var data = await unit.SourceSignal.GetAsync();
      var currentTick = unit.SourceSignal.Tick;
      unit.SourceSignal = new CacheSignalSource(cache, unit);
      unit.SourceSignal.Set(data, currentTick);
    }

    #endregion

    #region messaging to GUI

    // protected: allows to signal to subclasses in derived assemblies
    protected void SignalRoiStarted(int roiIndex, string clientName = "Localhost")
    {
      EvtRoiStarted?.Invoke(this, new RoiProcessingEventArgs(roiIndex, clientName));
    }
    /// <summary>
    /// Raised for every processed ROI, with a null result after cancellation or a batched-path
    /// error.
    /// </summary>
    protected void SignalRoiFinished(int roiIndex, RoiSortingResult roiResult, string clientName = "Localhost")
    {
      EvtRoiFinished?.Invoke(this, new RoiProcessingFinishedEventArgs(roiIndex, clientName, roiResult));
    }

    protected void SignalRoiCancelled(int roiIndex, string clientName = "Localhost")
    {
      EvtRoiCancelled?.Invoke(this, new RoiProcessingEventArgs(roiIndex, clientName));
    }

    /// <summary>
    /// Does nothing here; derived classes can override it.
    /// </summary>
    public virtual void Finish()
    {
    }

    #endregion
  }
}
