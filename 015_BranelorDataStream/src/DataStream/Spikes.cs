using System;
using System.Collections.Generic;

namespace Branelor.DataStream
{
    /// <summary>
    /// Describes a spike entity: the cutout window (µs) around each spike time stamp and the sample
    /// interval. One stored spike record is "TimeStamp" (int64), "SensorID" (int32), then
    /// <see cref="Samples"/> doubles named "1".."n".
    /// </summary>
    public class InfoSpike : InfoBaseAnalog
    {
        /// <summary>
        /// Gets or sets the group ID.
        /// </summary>
        public int GroupID { get; set; }

        /// <summary>
        /// Gets or sets the time of the cutout before the spike in µs.
        /// </summary>
        public long PreInterval { get; set; }

        /// <summary>
        /// Gets or sets the time of the cutout after the spike in µs.
        /// </summary>
        public long PostInterval { get; set; }

        /// <summary>
        /// Gets the number of waveform samples, (PreInterval + PostInterval) / Tick (0 without a tick).
        /// </summary>
        public int Samples
        {
            get { return Tick > 0 ? (int)((PreInterval + PostInterval) / Tick) : 0; }
        }

        /// <summary>
        /// Gets the compound record type of one stored spike.
        /// </summary>
        public List<Tuple<string, enRawDataType>> GetSpikeDataType()
        {
            var result = new List<Tuple<string, enRawDataType>>
            {
                new Tuple<string, enRawDataType>("TimeStamp", enRawDataType.TimeStamp),
                new Tuple<string, enRawDataType>("SensorID", enRawDataType.Int32),
            };
            for (int i = 1; i <= Samples; i++)
            {
                result.Add(new Tuple<string, enRawDataType>(i.ToString(), enRawDataType.Double));
            }
            return result;
        }
    }

    /// <summary>
    /// One detected spike: its sensor, time stamp (µs) and waveform cutout.
    /// </summary>
    public class DataSpike
    {
        /// <summary>
        /// Gets or sets the sensor ID.
        /// </summary>
        public int SensorID { get; set; }

        /// <summary>
        /// Gets or sets the time stamp in µs.
        /// </summary>
        public long TimeStamp { get; set; }

        /// <summary>
        /// Gets or sets the waveform cutout.
        /// </summary>
        public double[] Waveform { get; set; }

        /// <summary>
        /// Initializes an empty spike.
        /// </summary>
        public DataSpike()
        {
            Waveform = new double[0];
        }

        /// <summary>
        /// Initializes a spike.
        /// </summary>
        public DataSpike(int sensorID, long timeStamp, double[] waveform)
        {
            SensorID = sensorID;
            TimeStamp = timeStamp;
            Waveform = waveform ?? new double[0];
        }

        /// <summary>
        /// Reads a spike from a stored record (see <see cref="InfoSpike"/>) of recordSize bytes at offset.
        /// </summary>
        public DataSpike(byte[] record, int offset, int recordSize)
        {
            TimeStamp = BitConverter.ToInt64(record, offset);
            SensorID = BitConverter.ToInt32(record, offset + 8);
            Waveform = new double[Math.Max(0, (recordSize - 12) / 8)];
            Buffer.BlockCopy(record, offset + 12, Waveform, 0, Waveform.Length * 8);
        }

        /// <summary>
        /// Gets the stored record (see <see cref="InfoSpike"/>) with the waveform cut or zero-padded to samples values.
        /// </summary>
        public byte[] ToArray(int samples)
        {
            var result = new byte[12 + samples * 8];
            Buffer.BlockCopy(BitConverter.GetBytes(TimeStamp), 0, result, 0, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(SensorID), 0, result, 8, 4);
            Buffer.BlockCopy(Waveform, 0, result, 12, Math.Min(samples, Waveform.Length) * 8);
            return result;
        }
    }
}
