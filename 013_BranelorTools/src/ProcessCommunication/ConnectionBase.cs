using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// A connection that carries the calls of one <see cref="BaseCommunicator"/> to the other
    /// process: the common base of the servers and clients of .Pipes and .TCP. Each object makes
    /// one connection; to accept or make another, create a new one.
    /// Once the streams are open, both sides greet each other with the application name and
    /// their machine name; a peer of another application is rejected. Then a reader thread hands
    /// incoming calls to the communicator and a writer thread sends the queued calls.
    /// </summary>
    public abstract class ConnectionBase : IDisposable
    {
        /// <summary>
        /// How long the peer has to greet after the streams are open.
        /// </summary>
        private const int GreetingTimeout = 10000;

        /// <summary>
        /// How long Close waits for queued calls to be written.
        /// </summary>
        private const int FlushTimeout = 5000;

        private readonly object sync = new object();
        private readonly BaseCommunicator communicator;
        private BlockingCollection<byte[]> sendQueue;
        private Stream input;
        private Stream output;
        private Thread writerThread;
        private bool used;
        private volatile bool closed;
        private volatile enState state = enState.Disconnected;

        /// <summary>
        /// Creates the connection for a communicator.
        /// </summary>
        /// <param name="communicator">Sends and receives the calls.</param>
        /// <param name="applicationName">Name both sides must share, e.g. "CMOS-MEA-Tools".</param>
        protected ConnectionBase(BaseCommunicator communicator, string applicationName)
        {
            this.communicator = communicator ?? throw new ArgumentNullException(nameof(communicator));
            ApplicationName = applicationName ?? "";
        }

        /// <summary>
        /// Raised on every change of <see cref="State"/>; on a lost connection it is raised on
        /// the connection's own thread.
        /// </summary>
        public event EventHandler<StateEventArgs> EvtState;

        /// <summary>
        /// Name of the application both sides must share.
        /// </summary>
        public string ApplicationName { get; }

        /// <summary>
        /// The current state.
        /// </summary>
        public enState State
        {
            get => state;
            private set => state = value;
        }

        /// <summary>
        /// True while connected.
        /// </summary>
        public bool IsConnected => State == enState.Connected;

        /// <summary>
        /// Machine name the peer gave when it greeted; null before that.
        /// </summary>
        public string RemoteHostname { get; private set; }

        /// <summary>
        /// True once Close or Dispose was called, or the connection was lost.
        /// </summary>
        protected bool IsClosed => closed;

        /// <summary>
        /// Closes the connection, or stops waiting for one. Calls queued for sending are written
        /// first (for a few seconds at most). Nothing happens if it is already closed.
        /// </summary>
        /// <param name="notify">True: raise <see cref="EvtState"/> with Disconnected (as when
        /// the peer leaves); false: close silently.</param>
        public void Close(bool notify)
        {
            Shutdown(notify, true);
        }

        /// <summary>
        /// Closes the connection silently, like Close(false).
        /// </summary>
        public void Dispose()
        {
            Shutdown(false, true);
        }

        /// <summary>
        /// Marks the start of waiting or connecting; only once per object.
        /// </summary>
        /// <exception cref="InvalidOperationException">The object was already started or closed.</exception>
        protected void BeginConnect()
        {
            lock (sync)
            {
                if (used || closed)
                    throw new InvalidOperationException("A connection object connects only once; create a new one.");
                used = true;
            }
            SetState(enState.Waiting);
        }

        /// <summary>
        /// Greets the peer over the opened streams and, if it is the same application, starts
        /// exchanging calls. On any other outcome the connection is closed silently.
        /// </summary>
        /// <param name="inputStream">Stream the peer writes to.</param>
        /// <param name="outputStream">Stream the peer reads from (may be the same object).</param>
        protected async Task<enConnectionResult> Open(Stream inputStream, Stream outputStream)
        {
            lock (sync)
            {
                input = inputStream;
                output = outputStream;
            }
            if (closed)
            {
                ReleaseStreams();
                return enConnectionResult.Cancelled;
            }

            enConnectionResult result;
            try
            {
                WriteMessage(outputStream, MessageCodec.EncodeGreeting(ApplicationName, Environment.MachineName));
                Task<byte[]> read = Task.Run(() => ReadMessage(inputStream));
                if (await Task.WhenAny(read, Task.Delay(GreetingTimeout)).ConfigureAwait(false) != read)
                    result = enConnectionResult.Rejected;
                else if (read.Result != null && MessageCodec.TryDecodeGreeting(read.Result, out string application, out string machine)
                         && application == ApplicationName)
                {
                    RemoteHostname = machine;
                    result = enConnectionResult.Success;
                }
                else
                    result = enConnectionResult.Rejected;
            }
            catch (Exception)
            {
                result = closed ? enConnectionResult.Cancelled : enConnectionResult.Failed;
            }

            if (result == enConnectionResult.Success)
            {
                lock (sync)
                {
                    if (!closed)
                    {
                        // Connected before the reader starts, so that a call answered at once
                        // can be sent; the event follows below.
                        State = enState.Connected;
                        sendQueue = new BlockingCollection<byte[]>();
                        communicator.Attach(this);
                        writerThread = new Thread(() => WriteLoop(outputStream)) { IsBackground = true, Name = "ProcessCommunication writer" };
                        writerThread.Start();
                        new Thread(() => ReadLoop(inputStream)) { IsBackground = true, Name = "ProcessCommunication reader" }.Start();
                    }
                    else
                        result = enConnectionResult.Cancelled;
                }
            }

            if (result != enConnectionResult.Success)
                Shutdown(false, false);
            else if (!closed)
                EvtState?.Invoke(this, new StateEventArgs(enState.Connected));
            return result;
        }

        /// <summary>
        /// Ends a wait that has not produced a connection (Close or a timeout) and frees what
        /// the derived class holds besides the streams given to Open. Called once.
        /// </summary>
        protected abstract void ReleaseResources();

        /// <summary>
        /// Queues a message for sending; false if not connected.
        /// </summary>
        internal bool Send(byte[] message)
        {
            BlockingCollection<byte[]> queue = sendQueue;
            if (queue == null || !IsConnected)
                return false;
            try
            {
                return queue.TryAdd(message);
            }
            catch (InvalidOperationException)
            {
                // Completed by a concurrent close.
                return false;
            }
        }

        private void ReadLoop(Stream stream)
        {
            try
            {
                byte[] message;
                while (!closed && (message = ReadMessage(stream)) != null)
                    communicator.Receive(message);
            }
            catch (Exception ex)
            {
                // IOException or ObjectDisposedException: the peer left or the streams were closed.
                if (!closed && !(ex is IOException || ex is ObjectDisposedException))
                    Console.WriteLine("ProcessCommunication: connection dropped: " + ex.Message);
            }
            ShutdownFromLoop();
        }

        private void WriteLoop(Stream stream)
        {
            try
            {
                foreach (byte[] message in sendQueue.GetConsumingEnumerable())
                    WriteMessage(stream, message);
            }
            catch (Exception ex)
            {
                if (!closed && !(ex is IOException || ex is ObjectDisposedException))
                    Console.WriteLine("ProcessCommunication: connection dropped: " + ex.Message);
                ShutdownFromLoop();
            }
        }

        /// <summary>
        /// Closes after the peer left, raising EvtState; the loops' threads must not end with an
        /// exception, so one from an event handler is only reported.
        /// </summary>
        private void ShutdownFromLoop()
        {
            try
            {
                Shutdown(true, false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ProcessCommunication: error in a Disconnected handler: " + ex);
            }
        }

        private void Shutdown(bool notify, bool flush)
        {
            lock (sync)
            {
                if (closed)
                    return;
                closed = true;
            }

            if (sendQueue != null)
            {
                sendQueue.CompleteAdding();
                if (flush && writerThread != null && Thread.CurrentThread != writerThread)
                    writerThread.Join(FlushTimeout);
            }
            communicator.Detach(this);
            try
            {
                ReleaseResources();
            }
            catch (Exception ex)
            {
                Console.WriteLine("ProcessCommunication: error while closing: " + ex.Message);
            }
            ReleaseStreams();

            State = enState.Disconnected;
            if (notify)
                EvtState?.Invoke(this, new StateEventArgs(enState.Disconnected));
        }

        private void ReleaseStreams()
        {
            Stream inStream, outStream;
            lock (sync)
            {
                inStream = input;
                outStream = output;
                input = null;
                output = null;
            }
            try { outStream?.Dispose(); } catch (Exception) { }
            try { inStream?.Dispose(); } catch (Exception) { }
        }

        private void SetState(enState state)
        {
            if (State == state)
                return;
            State = state;
            EvtState?.Invoke(this, new StateEventArgs(state));
        }

        /// <summary>
        /// Writes the Int32 length, then the message.
        /// </summary>
        private static void WriteMessage(Stream stream, byte[] message)
        {
            byte[] header = BitConverter.GetBytes(message.Length);
            stream.Write(header, 0, header.Length);
            stream.Write(message, 0, message.Length);
            stream.Flush();
        }

        /// <summary>
        /// Reads one message; null when the stream ends before it starts.
        /// </summary>
        private static byte[] ReadMessage(Stream stream)
        {
            var header = new byte[sizeof(int)];
            if (!ReadExactly(stream, header, true))
                return null;
            int length = BitConverter.ToInt32(header, 0);
            if (length < 0)
                throw new IOException("Corrupt message length " + length + ".");
            var message = new byte[length];
            ReadExactly(stream, message, false);
            return message;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, bool endAllowed)
        {
            int done = 0;
            while (done < buffer.Length)
            {
                int n = stream.Read(buffer, done, buffer.Length - done);
                if (n <= 0)
                {
                    if (done == 0 && endAllowed)
                        return false;
                    throw new EndOfStreamException("The connection ended inside a message.");
                }
                done += n;
            }
            return true;
        }
    }
}
