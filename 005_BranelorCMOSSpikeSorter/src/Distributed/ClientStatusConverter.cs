/*
 * Converts a ClientStatus to and from a fixed 16-byte form. It holds four 32-bit integers in this
 * order: CPU load, memory load, active threads, total threads. Each is in the machine's byte
 * order, as BitConverter gives it.
 */
using System;
using Branelor.ProcessCommunication.Utils;

namespace Branelor.CMOS.SpikeSorter.Distributed {
    class ClientStatusConverter : BaseTypeConverter {
        public override byte[] Encode(object parameter) {
            var cs = (ClientStatus)parameter;
            byte[] result = new byte[sizeof(int) * 4];

            Buffer.BlockCopy(BitConverter.GetBytes(cs.CpuLoadPercentage), 0, result, 0, sizeof(int));
            Buffer.BlockCopy(BitConverter.GetBytes(cs.MemoryLoadPercentage), 0, result, 4, sizeof(int));
            Buffer.BlockCopy(BitConverter.GetBytes(cs.NumActiveThreads), 0, result, 8, sizeof(int));
            Buffer.BlockCopy(BitConverter.GetBytes(cs.NumTotalThreads), 0, result, 12, sizeof(int));
            return result;
        }

        /// <summary>
        /// Reads from the caller's offset and moves it past the 16 bytes it uses, so several values
        /// can be decoded from one array; starting at offset 10, it reads bytes 10 to 25 and leaves
        /// offset at 26.
        /// </summary>
        public override object Decode(byte[] array, ref int offset) {
            var result = new ClientStatus {
                CpuLoadPercentage = BitConverter.ToInt32(array, offset)
            };
            offset += sizeof(int);
            result.MemoryLoadPercentage = BitConverter.ToInt32(array, offset);
            offset += sizeof(int);
            result.NumActiveThreads = BitConverter.ToInt32(array, offset);
            offset += sizeof(int);
            result.NumTotalThreads = BitConverter.ToInt32(array, offset);
            offset += sizeof(int);

            return result;
        }
    }
}
