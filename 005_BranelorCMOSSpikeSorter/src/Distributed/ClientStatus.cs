using Branelor.ProcessCommunication.Utils;

namespace Branelor.CMOS.SpikeSorter.Distributed {
    /// <summary>
    /// Marked so the communication layer sends it with the converter returned by Converter.
    /// </summary>
    [BranelorConvertableType]
    public class ClientStatus {
        [BranelorConverter]
        public static ITypeConverter Converter => GetConverter();

        private static ITypeConverter GetConverter() {
            return new ClientStatusConverter();
        }

        /// <summary>
        /// Current CPU load of the machine the client is running on. Values in [0;100]
        /// </summary>
        public int CpuLoadPercentage { get; set; }

        /// <summary>
        /// Current RAM load of the machine the client is running on. Values in [0;100]
        /// </summary>
        public int MemoryLoadPercentage { get; set; }

        /// <summary>
        /// Number of active/busy threads of this client. Might not reflect the actual number of cores on this machine.
        /// </summary>
        public int NumActiveThreads { get; set; }

        /// <summary>
        /// Total number of cores available to the software.
        /// Might not reflect the actual number of cores on this machine.
        /// </summary>
        public int NumTotalThreads { get; set; }
    }
}
