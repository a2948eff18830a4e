/*
 * Wraps the AVI Recorder with an open/close lifecycle. Frame size, rate and pixel format pass
 * straight through to it, while Compression is applied only when Open is called. On guards Open
 * and Close, so a repeated call does nothing, and each state change is reported through EvtState.
 * AddFrame forwards bitmaps to the recorder.
 */
namespace IxvoVex
{
  using System;
  using System.Drawing;
  using IxvoVex.AVI;

  public class MovieRecorder
  {
    /// <summary>
    /// One recorder is reused across Open/Close cycles.
    /// </summary>
    private Recorder recorderAVI = new Recorder();
    private enMovieType movieType;
    private enMovieCompression movieCompression;

    public event StateEventHandler EvtState;

    public bool On { get; private set; }

    public enMovieType MovieType
    {
      get
      {
        return movieType;
      }

      set
      {
        movieType = value;
      }
    }

    public double FrameRate
    {
      get { return this.recorderAVI.FrameRate; }
      set { this.recorderAVI.FrameRate = value; }
    }

    public int FrameWidth
    {
      get { return this.recorderAVI.FrameWidth; }
      set { this.recorderAVI.FrameWidth = value; }
    }

    public int FrameHeight
    {
      get { return this.recorderAVI.FrameHeight; }
      set { this.recorderAVI.FrameHeight = value; }
    }

    public System.Drawing.Imaging.PixelFormat PixelFormat
    {
      get { return this.recorderAVI.PixelFormat; }
      set { this.recorderAVI.PixelFormat = value; }
    }

    /// <summary>
    /// Only stored here; it takes effect at the next Open.
    /// </summary>
    public enMovieCompression Compression
    {
      get
      {
        return movieCompression;
      }

      set
      {
        movieCompression = value;
      }
    }

    public MovieRecorder()
    {
      this.On = false;
    }

    public void Open(string fileName)
    {
      // Settings changed while the file is open stay unused until it is closed and reopened.
      if (!On)
      {
        // Only the On and Off values set WriteCompressed; any other value leaves the recorder's
        // previous setting.
        if (this.movieCompression == enMovieCompression.On)
        {
          this.recorderAVI.WriteCompressed = true;
        }
        else if (this.movieCompression == enMovieCompression.Off)
        {
          this.recorderAVI. WriteCompressed = false;
        }

        this.recorderAVI.Open(fileName);
        // Set only after Open returns, so if the recorder throws, On stays false.
        On = true;

        this.NotifyState(enTask.Recording, enTaskState.Running);
      }
    }

    public void AddFrame(Bitmap bm)
    {
      this.recorderAVI.AddFrame(bm);
    }

    public void Close()
    {
      if (this.On)
      {
        // Cleared before closing, so a failing Close does not leave the recorder marked open.
        this.On = false;

        this.recorderAVI.Close();

        this.NotifyState(enTask.Recording, enTaskState.Finished);
      }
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
      Recording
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
