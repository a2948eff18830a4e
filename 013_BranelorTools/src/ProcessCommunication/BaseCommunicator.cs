using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Branelor.ProcessCommunication
{
    /// <summary>
    /// One side of a remote call protocol between two processes. A derived class sends a call
    /// with SendOnExecute (the method name and its arguments); the other side's communicator
    /// runs its own public method of that name with those arguments. So both sides declare the
    /// methods of the protocol: the sending side's method sends, the receiving side's method acts.
    /// Methods are matched by name and argument count. Arguments may be simple values (numbers,
    /// bool, string, enums, Guid, ...), [BranelorConvertableType] types, or [Serializable] types.
    /// A communicator is attached to one connection (a server or client of .Pipes or .TCP).
    /// </summary>
    public abstract class BaseCommunicator
    {
        private readonly bool queueCalls;
        private readonly object callSync = new object();
        private Task lastCall = Task.FromResult(0);
        private volatile ConnectionBase connection;

        /// <summary>
        /// Creates the communicator.
        /// </summary>
        /// <param name="queueCalls">True: received calls run one after another, in the order
        /// they arrived, on a worker thread, so that a long call does not hold up receiving (the
        /// host uses this). False: each call runs on the receiving thread before the next message
        /// is read.</param>
        protected BaseCommunicator(bool queueCalls)
        {
            this.queueCalls = queueCalls;
        }

        /// <summary>
        /// True while the connection this communicator is attached to is connected.
        /// </summary>
        public bool IsConnected => connection?.IsConnected == true;

        /// <summary>
        /// Packs arguments for <see cref="SendOnExecute(object[], string)"/>.
        /// </summary>
        protected static object[] Args(params object[] args)
        {
            return args;
        }

        /// <summary>
        /// Asks the other side to run its public method of the given name with these arguments.
        /// The call is queued for sending and this returns at once; calls arrive in the order
        /// they were sent.
        /// </summary>
        /// <returns>False if there is no connection, so the call was dropped.</returns>
        /// <exception cref="ArgumentException">An argument has a type that cannot be sent.</exception>
        protected bool SendOnExecute(object[] args, string method)
        {
            byte[] message = MessageCodec.EncodeCall(method, args ?? new object[0]);
            ConnectionBase current = connection;
            return current != null && current.Send(message);
        }

        /// <summary>
        /// Asks the other side to run its public method of the given name without arguments.
        /// </summary>
        /// <returns>False if there is no connection, so the call was dropped.</returns>
        protected bool SendOnExecute(string method)
        {
            return SendOnExecute(new object[0], method);
        }

        internal void Attach(ConnectionBase newConnection)
        {
            connection = newConnection;
        }

        internal void Detach(ConnectionBase oldConnection)
        {
            if (connection == oldConnection)
                connection = null;
        }

        /// <summary>
        /// Decodes a received call and runs it, or queues it. A call that cannot be decoded or
        /// that throws is reported on the console and does not end the connection.
        /// </summary>
        internal void Receive(byte[] message)
        {
            MethodInfo method;
            object[] args;
            try
            {
                Decode(message, out method, out args);
            }
            catch (Exception ex)
            {
                Console.WriteLine("ProcessCommunication: dropped a call that could not be decoded: " + ex.Message);
                return;
            }

            if (!queueCalls)
            {
                Invoke(method, args);
                return;
            }
            lock (callSync)
            {
                lastCall = lastCall.ContinueWith(t => Invoke(method, args), TaskScheduler.Default);
            }
        }

        private void Decode(byte[] message, out MethodInfo method, out object[] args)
        {
            using (var stream = new MemoryStream(message, 0, message.Length, false, true))
            using (var reader = new BinaryReader(stream))
            {
                MessageCodec.ReadCallHeader(reader, out string name, out int count);
                method = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == name && !m.IsSpecialName && !m.IsGenericMethodDefinition
                                         && m.DeclaringType != typeof(object) && m.GetParameters().Length == count);
                if (method == null)
                    throw new MissingMethodException(GetType().FullName, name + " (" + count + " arguments)");

                ParameterInfo[] parameters = method.GetParameters();
                args = new object[count];
                for (int i = 0; i < count; i++)
                    args[i] = MessageCodec.ReadArgument(reader, message, parameters[i].ParameterType);
            }
        }

        private void Invoke(MethodInfo method, object[] args)
        {
            try
            {
                method.Invoke(this, args);
            }
            catch (Exception ex)
            {
                Exception inner = (ex as TargetInvocationException)?.InnerException ?? ex;
                Console.WriteLine("ProcessCommunication: call " + method.Name + " failed: " + inner);
            }
        }
    }
}
