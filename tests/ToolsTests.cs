/*
 * Checks unit text conversion for time, voltage and resistance, and sends one call each over a
 * named pipe and over TCP. A worker Communicator encodes the arguments, one with a custom
 * converter, and the host Communicator decodes them and runs Reported by name. Reported completes
 * a task that the test awaits with a timeout.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Branelor.ProcessCommunication;
using Branelor.ProcessCommunication.Pipes;
using Branelor.ProcessCommunication.TCP;
using Branelor.ProcessCommunication.Utils;
using Xunit;
using Convert = Branelor.Tools.Convert;

namespace CMOSMEATools.Tests
{
    public class ToolsTests
    {
        /// <summary>
        /// Loopback only: the tests talk to themselves.
        /// </summary>
        private const string LoopbackAddress = "127.0.0.1";

        [Fact]
        public void TimeTextParsesToMicrosecondsAndFormatsBack()
        {
            // Time text parses to microseconds; a comma is accepted as the decimal separator and
            // "us" is accepted for µs.
            Assert.Equal(500, Convert.Time("500 µs"));
            Assert.Equal(1500, Convert.Time("1,5 ms"));
            Assert.Equal(20000000, Convert.Time("20 s"));
            Assert.Equal(60000000, Convert.Time("1 min"));
            Assert.Equal(100, Convert.Time("100 us"));

            // Formatting writes a dot as the decimal separator. 90000000 becomes "90 s", not
            // minutes, while 60000000 becomes "1 min".
            Assert.Equal("1.5 ms", Convert.Time(1500));
            Assert.Equal("1 min", Convert.Time(60000000));
            Assert.Equal("90 s", Convert.Time(90000000));
            Assert.Equal("123.456 ms", Convert.Time(123456, "ms"));
            foreach (string text in new[] { "100 µs", "2 ms", "50 ms", "20 s" })
                Assert.Equal(text, Convert.Time(Convert.Time(text)));

            // An unknown unit throws instead of returning a value.
            Assert.Throws<FormatException>(() => Convert.Time("5 parsecs"));
        }

        [Fact]
        public void VoltageAndResistanceTextUseTheBaseUnit()
        {
            // The second argument is the base unit's power of ten: 1 mV is 1e-3 V, which is 1e6
            // units of 1e-9 V, and -100000 units are -1e-4 V, or -100 µV.
            Assert.Equal(1000000, Convert.Voltage("1 mV", -9));
            Assert.Equal("-100 µV", Convert.Voltage(-100000, -9));
            // Resistance counts in ohms: 800 kOhm is 800000, and 1500 written in kOhm is 1.5.
            Assert.Equal(800000, Convert.Resistance("800 kOhm"));
            Assert.Equal("1.5 kOhm", Convert.Resistance(1500, "kOhm"));
        }

        [Fact]
        public async Task CallThroughNamedPipeArrivesDecoded()
        {
            // The pipe name carries a fresh Guid, so runs cannot collide.
            var config = new PipeServerConfig("CMOSMEAToolsTest", "In" + Guid.NewGuid().ToString("N"), "Out", 5000);
            var host = new Communicator(true);
            var worker = new Communicator(false);
            using (var server = new PipeServer(host, config))
            using (var client = new PipeClient(worker, config))
            {
                var disconnected = new TaskCompletionSource<bool>();
                server.EvtState += (s, e) => { if (e.State == enState.Disconnected) disconnected.TrySetResult(true); };
                // Start is awaited only after Connect; awaiting it first could wait on a client
                // that has not connected yet.
                Task<enConnectionResult> start = server.Start(".");
                Assert.Equal(enConnectionResult.Success, await client.Connect("."));
                Assert.Equal(enConnectionResult.Success, await start);

                worker.Report(3, new Status { Load = 42 }, enLevel.High, new List<double> { 1.5 });
                // The host side decodes the call: 1.5 doubled is 3.
                Assert.Equal("3 42 High 3", await WithTimeout(host.Received.Task));

                // Closing the client should make the server report Disconnected, which completes
                // this task.
                client.Close(false);
                Assert.True(await WithTimeout(disconnected.Task));
            }
        }

        [Fact]
        public async Task CallThroughTcpArrivesDecoded()
        {
            var config = new TcpServerConfig("CMOSMEAToolsTest", FreePort());
            var host = new Communicator(true);
            var worker = new Communicator(false);
            using (var server = new TCPServer(host, config))
            using (var client = new TCPClient(worker, config))
            {
                Task<enConnectionResult> start = server.Start(LoopbackAddress);
                Assert.Equal(enConnectionResult.Success, await client.Connect(LoopbackAddress));
                Assert.Equal(enConnectionResult.Success, await start);

                worker.Report(7, new Status { Load = 9 }, enLevel.Low, new List<double> { 2 });
                // Here 2 doubled is 4.
                Assert.Equal("7 9 Low 4", await WithTimeout(host.Received.Task));
            }
        }

        private static async Task<T> WithTimeout<T>(Task<T> task)
        {
            // If the 10-second delay wins, Assert.Same fails instead of the test hanging.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000)));
            return await task;
        }

        /// <summary>
        /// Binding to port 0 lets the system pick a free port, which is read and released for the
        /// server.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Parse(LoopbackAddress), 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public enum enLevel { Low, High }

        /// <summary>
        /// A type sent with its own converter, as the sorter's ClientStatus is.
        /// </summary>
        [BranelorConvertableType]
        public class Status
        {
            [BranelorConverter]
            public static ITypeConverter Converter => new StatusConverter();

            public int Load { get; set; }
        }

        private class StatusConverter : BaseTypeConverter
        {
            /// <summary>
            /// Encodes Load as the four bytes from BitConverter, in the machine's byte order.
            /// </summary>
            public override byte[] Encode(object parameter) => BitConverter.GetBytes(((Status)parameter).Load);

            public override object Decode(byte[] array, ref int offset)
            {
                var status = new Status { Load = BitConverter.ToInt32(array, offset) };
                // Advancing offset past the int lets decoding of the next argument start right
                // after this one.
                offset += sizeof(int);
                return status;
            }
        }

        /// <summary>
        /// Both ends of the protocol, as the sorter's ClientCommunicator: Report sends, Reported
        /// runs on the other side.
        /// </summary>
        private class Communicator : BaseCommunicator
        {
            public Communicator(bool queueCalls) : base(queueCalls)
            {
            }

            public TaskCompletionSource<string> Received { get; } = new TaskCompletionSource<string>();

            public void Report(int id, Status status, enLevel level, List<double> values)
            {
                // nameof ties the target to Reported, so the receiving side runs Reported with the
                // decoded arguments.
                SendOnExecute(Args(id, status, level, values), nameof(Reported));
            }

            public void Reported(int id, Status status, enLevel level, List<double> values)
            {
                // TrySetResult keeps only the first call's text, and values[0] * 2 shows the list
                // arrived.
                Received.TrySetResult($"{id} {status.Load} {level} {values[0] * 2}");
            }
        }
    }
}
