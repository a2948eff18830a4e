/*
 * Renders a movie on a background thread. CreateMovie reads the From/To/SampleInterval window
 * once. Then, for each time step, it pulls raw channel values from the buffer, scales them by
 * ConversionFactor and passes them to MapCreator.Create. StopMovie and PauseMovie only set
 * volatile flags that the worker polls. EvtState reports Running and Finished from the worker
 * thread.
 */
namespace IxvoVex
{
  using System;
  using System.Collections.Generic;
  using System.Threading;
  using Branelor.Tools;

  public class MovieCreator
  {
    private Branelor.Tools.Buffer buffer;

    private MovieProperty property;

    private MapCreator mapCreator;

    private volatile bool stopMovie;

    private volatile bool pauseMovie;

    private Thread workerThread;

    /// <summary>
    /// Serializes MapCreator calls between workers, so two runs never render a frame at the same
    /// time.
    /// </summary>
    private readonly object renderLock = new object();

    public event StateEventHandler EvtState;

    /// <summary>
    /// Multiplier applied to each raw int channel value; the product is a long, for example 5 *
    /// 1000 = 5000.
    /// </summary>
    public long ConversionFactor { get; set; }

    public List<int> ShowChIDs { get; set; }

    public List<int> ProcessDataChIDs { get; set; }

    public MovieCreator(Branelor.Tools.Buffer buffer, MapCreator mapCreator, MovieProperty property)
    {
      this.buffer = buffer;
      this.mapCreator = mapCreator;
      this.property = property;
    }

    public void StartMovie()
    {
      // Cleared first, so a run started after StopMovie is not stopped at once.
      this.stopMovie = false;
      this.workerThread = new Thread(new ThreadStart(this.CreateMovie));
      this.workerThread.Start();
    }

    public void StopMovie()
    {
      this.stopMovie = true;
    }


    public void PauseMovie(bool pause)
    {
      this.pauseMovie = pause;
    }


    private void CreateMovie()
    {
      this.NotifyState(enTask.CreateMovie, enTaskState.Running);

      long from = this.property.From;
      long to = this.property.To;
      long sampleInterval = this.property.SampleInterval;

      lock (this.renderLock)
      {
        this.mapCreator.Update();
      }


      // t advances only after a frame has been rendered, so From 0, To 10, SampleInterval 3 gives
      // frames at 0, 3, 6 and 9. With an interval of zero or less, only StopMovie or a newer
      // worker ends the loop.
      for (long t = from; t < to && !this.stopMovie; )
      {
        if (this.pauseMovie)
        {
          Thread.Sleep(100);
          // continue re-checks the loop condition, so StopMovie still ends a paused run.
          continue;
        }

        lock (this.renderLock)
        {
          // A newer StartMovie has replaced this worker; end this run.
          if (this.workerThread != Thread.CurrentThread)
          {
            break;
          }

          Dictionary<int, int> data = this.buffer.Get(this.ProcessDataChIDs, t);

          Dictionary<int, long> dataProcessed = new Dictionary<int, long>();
          Dictionary<int, long> X = new Dictionary<int, long>();

          foreach (KeyValuePair<int, int> channelData in data)
          {
            dataProcessed.Add(channelData.Key, channelData.Value * this.ConversionFactor);
          }

          this.mapCreator.Create(t, this.ShowChIDs, dataProcessed, X);

          t += sampleInterval;
        }
      }

      this.NotifyState(enTask.CreateMovie, enTaskState.Finished);
    }

    private void NotifyState(enTask task, enTaskState taskState)
    {
      if (this.EvtState != null)
      {
        this.EvtState(this, new StateEventArgs(task, taskState));
      }
    }


    public enum enTask
    {
      CreateMovie
    }

    public enum enTaskState
    {
      Running,
      Finished
    }

    public delegate void StateEventHandler(object sender, StateEventArgs e);



    public class StateEventArgs : EventArgs
    {
      public enTask Task { get; private set; }

      public enTaskState TaskState { get; private set; }

      public StateEventArgs(enTask task, enTaskState taskState)
      {
        this.Task = task;
        this.TaskState = taskState;
      }
    }
  }
}
