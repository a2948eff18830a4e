using System;
using System.Threading;
using System.Collections.Generic;
using Branelor.Tools;
using Branelor.DataStream;

namespace Branelor.CMOS.Base
{
  /// <summary>
  /// A QueueBuffer object is supplied with data packets which are stored in an internal queue. 
  /// The latter is processed by a permanently running thread until the queue is empty.
  /// If a QueueBuffer has finished processing all its data, the queue is empty and the thread is dead.
  /// </summary>
  public class QueueBuffer
  {
    /// <summary>
    /// Packets are kept until their time is older than BufferDuration and then either dropped or,
    /// once dispatch is on, handed to EvtData from the worker thread.
    /// </summary>
    public delegate void DataEventHandler(DataPacket dataPacket);

    public event Action<WatchdogEventArgs> EvtWatchdog;

    public event DataEventHandler EvtData;

    public event Action<StateEventArgs> EvtState;

    public string Name { get; private set; }

    public int ID { get; private set; }

    /// <summary>
    /// Tick and buffer values are in the same time units as packet stamps; the constructor treats
    /// 100000 as 100 ms, and the timer gets WatchdogTick / 1000 milliseconds.
    /// </summary>
    public long WatchdogTick { get; set; }

    public long BufferDuration { get; set; }

    public enum enQueueState
    {
      Idle,
      Running
    }

    /// <summary>
    /// EvtState is raised on the thread that changes the state, which for both transitions is the
    /// worker thread.
    /// </summary>
    public enQueueState State
    {
      get { return state; }
      private set
      {
        state = value;

        if (EvtState != null)
          EvtState(new StateEventArgs(0, ID, Name, state));
      }
    }

    private readonly Queue<DataPacket> dataQueue = new Queue<DataPacket>();

    private volatile bool dispatch = false;

    private volatile bool finish = false;

    private volatile bool halt = false;

    private Thread workerThread = null;

    private Timer watchdogTimer = null;

    private long watchdogTimeStamp = 0;

    enQueueState state = enQueueState.Idle;

    long queueFrom = -1;

    long queueTo = -1;

    long queueBufferFrom = -1;

    long startDispatch = -1;

    /// <summary>
    /// Initialises a new QueueBuffer object.
    /// </summary>
    /// <param name="id">Id of the queue buffer.</param>
    /// <param name="name">Name of the queue buffer.</param>
    public QueueBuffer(int id, string name)
    {
      ID = id;
      Name = name;
      BufferDuration = 20 * 100000; // 2 s
      WatchdogTick = 100000; // 100 ms
    }

    /// <summary>
    /// Starts the processing and dispatching of the internal data queue.
    /// </summary>
    public void Start()
    {
      // Only an idle buffer can start; a second call while running does nothing.
      if (State == enQueueState.Idle)
      {
        finish = false;
        halt = false;

        dataQueue.Clear();

        queueFrom = 0;
        queueTo = 0;

        workerThread = new Thread(DoWork);
        workerThread.Name = Name;
        workerThread.Start();

        // The timer is one-shot and is re-armed in each tick, so ticks never overlap.
        watchdogTimeStamp = WatchdogTick;
        watchdogTimer = new Timer(OnWatchdogTimerTick);
        watchdogTimer.Change(WatchdogTick / 1000, -1);
      }
    }

    /// <summary>
    /// Stops the processing and dispatching of the internal data queue.
    /// </summary>
    public void Break()
    {
      // The worker stops at the next loop pass even if packets remain; the rest are discarded.
      halt = true;
    }

    /// <summary>
    /// Clears the data queue.
    /// </summary>
    public void Clear()
    {
      lock (dataQueue)
      {
        dataQueue.Clear();
      }
    }

    /// <summary>
    /// Starts the dispatching of the internal data queue.
    /// </summary>
    /// <param name="timeStamp"></param>
    public void StartDispatch(long timeStamp)
    {
      lock (dataQueue)
      {
        startDispatch = timeStamp;
        dispatch = true;
      }
    }

    /// <summary>
    /// Stops the dispatching of the internal data queue.
    /// </summary>
    public void StopDispatch()
    {
      lock (dataQueue)
      {
        dispatch = false;
      }
    }

    /// <summary>
    /// Finishes the processing and dispatching of the internal data queue.
    /// </summary>
    public void Finish()
    {
      // Finish lets the worker drain the queue, then blocks until the thread ends; calling it from
      // an EvtData or EvtState handler would block forever.
      finish = true;

      if (workerThread != null)
      {
        workerThread.Join();
        workerThread = null;
      }
    }

    /// <summary>
    /// Adds a data packet to the internal data queue and removes all packets that are older than the predefined buffer duration.
    /// </summary>
    /// <param name="data"></param>
    public void Add(DataPacket data)
    {
      lock (dataQueue)
      {
        queueTo = data.To;

        // Anything starting at or before this point is older than BufferDuration and may be
        // dropped while not dispatching. With To = 5000000 and duration 2000000 the cutoff is
        // 3000000; below the duration it is -1, so nothing is dropped.
        queueBufferFrom = data.To >= BufferDuration ? data.To - BufferDuration : -1;

        dataQueue.Enqueue(data);
      }
    }

    private void DoWork()
    {
      int num = 0;

      State = enQueueState.Running;

      while (!halt)
      {
        // The count is read under the lock but the packet is taken in a second lock; the count is
        // checked again there, since Clear may empty the queue in between.
        lock (dataQueue)
        {
          num = dataQueue.Count;
        }

        if (num > 0)
        {
          if (dispatch)
          {
            DataPacket data;

            lock (dataQueue)
            {
              if (dataQueue.Count == 0)
                continue;
              data = dataQueue.Dequeue();
              queueFrom = data.From;
            }

            // Packets that end at or before startDispatch are dequeued and silently dropped; a
            // packet spanning the start time is still passed on.
            if (data.From >= startDispatch)
            {
              // Handlers run outside the lock, so Add is not blocked while a handler works.
              EvtData?.Invoke(data);
            }
            else if (data.From <= startDispatch && data.To > startDispatch)
            {
              EvtData?.Invoke(data);
            }
          }
          else
          {
            DataPacket data;

            lock (dataQueue)
            {
              if (dataQueue.Count == 0)
                continue;
              data = dataQueue.Peek();
              // While not dispatching, at most one packet per pass is dropped, and only once it
              // has aged past the buffer window; the queue therefore holds roughly BufferDuration
              // of data ready for StartDispatch.
              if (data.From <= queueBufferFrom)
                queueFrom = dataQueue.Dequeue().From;
            }
          }
        }
        else
        {
          // The idle wait keeps the loop from spinning; finish only ends the loop once the queue
          // is empty.
          Thread.Sleep(25);

          if (finish == true)
            halt = true;
        }
      }

      lock (dataQueue)
      {
        dataQueue.Clear();
      }

      // The timer is stopped here by the worker, so the last watchdog tick may still arrive just
      // before Idle is raised.
      lock (dataQueue)
      {
        if (watchdogTimer != null)
        {
          watchdogTimer.Change(Timeout.Infinite, Timeout.Infinite);
          watchdogTimer.Dispose();
          watchdogTimer = null;
        }
      }

      State = enQueueState.Idle;
    }

    private void OnWatchdogTimerTick(object o)
    {
      // With no subscriber the timer is not re-armed, so watchdog reports stop for good until the
      // next Start.
      if (EvtWatchdog != null)
      {
        long currQueueFrom, currQueueTo;

        lock (dataQueue)
        {
          currQueueFrom = queueFrom;
          currQueueTo = queueTo;
        }

        EvtWatchdog(new WatchdogEventArgs(watchdogTimeStamp, ID, Name, currQueueFrom, currQueueTo));

        // The reported timestamp advances by the nominal tick, not by measured time.
        watchdogTimeStamp += WatchdogTick;

        lock (dataQueue)
        {
          if (watchdogTimer != null)
            watchdogTimer.Change(WatchdogTick / 1000, -1);
        }
      }
    }

    public class WatchdogEventArgs : EventArgs
    {
      public long TimeStamp { get; private set; }

      public int ID { get; private set; }

      public string Name { get; private set; }

      public long DataQueueFrom { get; private set; }

      public long DataQueueTo { get; private set; }

      public WatchdogEventArgs( long timeStamp, int id, string name, long dataQueueFrom, long dataQueueTo )
      {
        TimeStamp = timeStamp;
        ID = id;
        Name = name;
        DataQueueFrom = dataQueueFrom;
        DataQueueTo = dataQueueTo;
      }
    }

    public class StateEventArgs : EventArgs
    {
      public long TimeStamp { get; private set; }

      public int ID { get; private set; }

      public string Name { get; private set; }

      public enQueueState State { get; private set; }

      public StateEventArgs( long timeStamp, int id, string name, enQueueState state )
      {
        TimeStamp = timeStamp;
        ID = id;
        Name = name;
        State = state;
      }
    }
  }
}
