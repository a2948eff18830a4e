using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Branelor.DataStream;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// A unit (putative neuron) found by the spike sorter in one ROI: its source signal (the ROI's
    /// data unmixed by <see cref="Unmixing"/>), the peaks found in it, its spike-triggered averages,
    /// where it sits on the chip and the measures of its quality.
    /// </summary>
    [Serializable]
    public class NeuronUnit
    {
        /// <summary>
        /// The state of a unit during redundancy removal.
        /// </summary>
        public enum enState
        {
            None,
            Merged,
            ToDelete
        }

        /// <summary>
        /// The version of the HDF5 record written by <see cref="ToArray"/>.
        /// </summary>
        public const int H5Version = 1;

        private const string elementName = "NeuronUnit";

        /// <summary>
        /// Unique ID of the unit (names its cached data).
        /// </summary>
        public Guid ID { get; private set; } = Guid.NewGuid();

        /// <summary>
        /// State during redundancy removal.
        /// </summary>
        public enState State { get; set; }

        /// <summary>
        /// Index of the ROI the unit was found in.
        /// </summary>
        public int RoiIndex { get; set; }

        /// <summary>
        /// The ROI the unit was found in (a <see cref="MergedSpatialRoi"/> after redundancy removal).
        /// </summary>
        public SpatialRoi Roi { get; set; }

        /// <summary>
        /// The sensor with the largest spike-triggered average (-1: unknown).
        /// </summary>
        public int SensorID { get; set; } = -1;

        /// <summary>
        /// 1-based grid row of <see cref="SensorID"/>.
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// 1-based grid column of <see cref="SensorID"/>.
        /// </summary>
        public int Column { get; set; }

        /// <summary>
        /// Unmixing coefficients: channel ID to one coefficient per embedding lag.
        /// </summary>
        public Dictionary<int, double[]> Unmixing { get; set; }

        /// <summary>
        /// The user's tags.
        /// </summary>
        public List<string> Tags { get; set; } = new List<string>();

        /// <summary>Noise of the source signal (standard deviation estimate).</summary>
        public double NoiseStd { get; set; }

        /// <summary>Largest standard deviation of the spike cutouts at one sample.</summary>
        public double SDScore { get; set; }

        /// <summary>Standard deviation of the spike amplitudes.</summary>
        public double AmplitudeSD { get; set; }

        /// <summary>Relative standard deviation of the spike amplitudes.</summary>
        public double RSTD { get; set; }

        /// <summary>Isolation information against the nearest cluster (bits).</summary>
        public double IsoINN { get; set; }

        /// <summary>Isolation information against the background (bits).</summary>
        public double IsoIBg { get; set; }

        /// <summary>Distance of the spike amplitudes from the nearest cluster in noise units.</summary>
        public double Separability { get; set; }

        /// <summary>Largest absolute spike-triggered average over the noise of its channel.</summary>
        public double SNR { get; set; }

        /// <summary>Skewness of the source signal.</summary>
        public double Skewness { get; set; }

        /// <summary>Kurtosis of the source signal (3 for a normal distribution).</summary>
        public double Kurtosis { get; set; }

        /// <summary>Iterations of the ICA that found the unit.</summary>
        public int IcaIterations { get; set; }

        /// <summary>Whether that ICA converged.</summary>
        public bool IcaConverged { get; set; }

        /// <summary>
        /// The spike-triggered averages.
        /// </summary>
        public UnitSta STA { get; } = new UnitSta();

        /// <summary>
        /// The peaks of the source signal.
        /// </summary>
        public UnitPeaks Peaks { get; } = new UnitPeaks();

        /// <summary>
        /// The source signal (in memory unless replaced by a derived source).
        /// </summary>
        public SignalSource SourceSignal { get; set; } = new SignalSource();

        /// <summary>
        /// The spike times (µs): the times of the included peaks.
        /// </summary>
        public List<long> Time
        {
            get { return Peaks.GetIncludedTimeStamps(); }
        }

        /// <summary>
        /// The spike amplitudes: the amplitudes of the included peaks.
        /// </summary>
        public List<double> Amplitude
        {
            get { return Peaks.GetIncludedAmplitudes(); }
        }

        /// <summary>
        /// Constructor of an empty unit (to be read).
        /// </summary>
        public NeuronUnit()
        {
            Roi = new SpatialRoi();
            Unmixing = new Dictionary<int, double[]>();
        }

        /// <summary>
        /// Constructor of a unit found in a ROI.
        /// </summary>
        /// <param name="roiIndex">Index of the ROI.</param>
        /// <param name="roi">The ROI.</param>
        /// <param name="unmixing">Channel ID to unmixing coefficients per embedding lag.</param>
        public NeuronUnit(int roiIndex, SpatialRoi roi, Dictionary<int, double[]> unmixing)
        {
            RoiIndex = roiIndex;
            Roi = roi;
            Unmixing = unmixing;
        }

        #region HDF5 record

        /// <summary>
        /// The members of the unit record: the unit ID given to <see cref="ToArray"/>, location and
        /// measures.
        /// </summary>
        public static List<Tuple<string, enRawDataType>> GetH5DataType()
        {
            return new List<Tuple<string, enRawDataType>>
            {
                Tuple.Create("UnitID", enRawDataType.Int32),
                Tuple.Create("RoiIndex", enRawDataType.Int32),
                Tuple.Create("SensorID", enRawDataType.Int32),
                Tuple.Create("Row", enRawDataType.Int32),
                Tuple.Create("Column", enRawDataType.Int32),
                Tuple.Create("NoiseStd", enRawDataType.Double),
                Tuple.Create("SDScore", enRawDataType.Double),
                Tuple.Create("AmplitudeSD", enRawDataType.Double),
                Tuple.Create("RSTD", enRawDataType.Double),
                Tuple.Create("IsoINN", enRawDataType.Double),
                Tuple.Create("IsoIBg", enRawDataType.Double),
                Tuple.Create("Separability", enRawDataType.Double),
                Tuple.Create("SNR", enRawDataType.Double),
                Tuple.Create("Skewness", enRawDataType.Double),
                Tuple.Create("Kurtosis", enRawDataType.Double),
                Tuple.Create("IcaIterations", enRawDataType.Int32),
                Tuple.Create("IcaConverged", enRawDataType.Int32),
            };
        }

        /// <summary>
        /// The members of the unit record followed by the tags (one string, ";"-joined).
        /// </summary>
        public static List<Tuple<string, enRawDataType>> GetH5DataTypeWithTags()
        {
            var dataType = GetH5DataType();
            dataType.Add(Tuple.Create("Tags", enRawDataType.String));
            return dataType;
        }

        /// <summary>
        /// The unit as one record of <see cref="GetH5DataType"/> (or <see cref="GetH5DataTypeWithTags"/>):
        /// packed little-endian values; the tags are a char* (8 bytes) to a string that the Writer frees once written.
        /// </summary>
        /// <param name="id">The unit ID written into the record.</param>
        /// <param name="tags">Whether the tags are written.</param>
        public byte[] ToArray(int id, bool tags)
        {
            var bytes = new List<byte>();
            bytes.AddRange(BitConverter.GetBytes(id));
            bytes.AddRange(BitConverter.GetBytes(RoiIndex));
            bytes.AddRange(BitConverter.GetBytes(SensorID));
            bytes.AddRange(BitConverter.GetBytes(Row));
            bytes.AddRange(BitConverter.GetBytes(Column));
            foreach (double value in new[] { NoiseStd, SDScore, AmplitudeSD, RSTD, IsoINN, IsoIBg, Separability, SNR, Skewness, Kurtosis })
            {
                bytes.AddRange(BitConverter.GetBytes(value));
            }
            bytes.AddRange(BitConverter.GetBytes(IcaIterations));
            bytes.AddRange(BitConverter.GetBytes(IcaConverged ? 1 : 0));
            if (tags)
            {
                bytes.AddRange(BitConverter.GetBytes(Marshal.StringToHGlobalAnsi(string.Join(";", Tags)).ToInt64()));
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Reads the unit from a record written by <see cref="ToArray"/> (the unit ID in it is not
        /// kept; STA, peaks, source signal, unmixing and ROI are stored elsewhere).
        /// </summary>
        /// <param name="data">The record; a string member must point to live memory.</param>
        /// <param name="version">The record version (1).</param>
        /// <param name="tags">Whether the record holds the tags.</param>
        public void ToObject(byte[] data, int version, bool tags)
        {
            if (version != H5Version)
            {
                throw new NotSupportedException("Unit record version " + version + " is unknown");
            }
            int offset = 4;
            RoiIndex = ReadInt32(data, ref offset);
            SensorID = ReadInt32(data, ref offset);
            Row = ReadInt32(data, ref offset);
            Column = ReadInt32(data, ref offset);
            NoiseStd = ReadDouble(data, ref offset);
            SDScore = ReadDouble(data, ref offset);
            AmplitudeSD = ReadDouble(data, ref offset);
            RSTD = ReadDouble(data, ref offset);
            IsoINN = ReadDouble(data, ref offset);
            IsoIBg = ReadDouble(data, ref offset);
            Separability = ReadDouble(data, ref offset);
            SNR = ReadDouble(data, ref offset);
            Skewness = ReadDouble(data, ref offset);
            Kurtosis = ReadDouble(data, ref offset);
            IcaIterations = ReadInt32(data, ref offset);
            IcaConverged = ReadInt32(data, ref offset) != 0;
            if (tags)
            {
                string text = Marshal.PtrToStringAnsi(new IntPtr(BitConverter.ToInt64(data, offset))) ?? string.Empty;
                Tags = text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        private static int ReadInt32(byte[] data, ref int offset)
        {
            int value = BitConverter.ToInt32(data, offset);
            offset += 4;
            return value;
        }

        private static double ReadDouble(byte[] data, ref int offset)
        {
            double value = BitConverter.ToDouble(data, offset);
            offset += 8;
            return value;
        }

        #endregion

        #region XML

        /// <summary>
        /// Writes the unit as a NeuronUnit element: ID, location, measures and state as attributes;
        /// tags, ROI, unmixing, the STA's channels and window, the source signal's tick and the peaks
        /// (without cutouts) as children. The STA, source and cutout samples are not written.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="index">The unit's position in the export.</param>
        public Task Write(XmlWriter writer, int index)
        {
            var element = new XElement(elementName,
                new XAttribute("Index", index),
                new XAttribute("ID", ID),
                new XAttribute("State", State),
                new XAttribute("RoiIndex", RoiIndex),
                new XAttribute("SensorID", SensorID),
                new XAttribute("Row", Row),
                new XAttribute("Column", Column),
                new XAttribute("NoiseStd", NoiseStd),
                new XAttribute("SDScore", SDScore),
                new XAttribute("AmplitudeSD", AmplitudeSD),
                new XAttribute("RSTD", RSTD),
                new XAttribute("IsoINN", IsoINN),
                new XAttribute("IsoIBg", IsoIBg),
                new XAttribute("Separability", Separability),
                new XAttribute("SNR", SNR),
                new XAttribute("Skewness", Skewness),
                new XAttribute("Kurtosis", Kurtosis),
                new XAttribute("IcaIterations", IcaIterations),
                new XAttribute("IcaConverged", IcaConverged),
                new XElement("Tags", Tags.Select(x => new XElement("Tag", x))),
                new XElement("Unmixing", (Unmixing ?? new Dictionary<int, double[]>()).OrderBy(x => x.Key).Select(x =>
                    new XElement("Channel", new XAttribute("ID", x.Key), string.Join(" ", x.Value.Select(XmlConvert.ToString))))),
                new XElement("STA",
                    new XAttribute("Tick", STA.Tick),
                    new XAttribute("PreInterval", STA.PreInterval),
                    new XAttribute("PostInterval", STA.PostInterval),
                    new XAttribute("Channels", string.Join(" ", STA.GetKeys()))),
                new XElement("SourceSignal", new XAttribute("Tick", SourceSignal.Tick)),
                new XElement("Peaks",
                    new XAttribute("Tick", Peaks.Tick),
                    Peaks.GetWithoutCutout().Select(x => new XElement("Peak",
                        new XAttribute("TimeStamp", x.TimeStamp),
                        new XAttribute("Amplitude", x.Amplitude),
                        new XAttribute("Include", x.IncludePeak)))));

            var roi = new XDocument();
            using (var roiWriter = roi.CreateWriter())
            {
                (Roi ?? new SpatialRoi()).Write(roiWriter);
            }
            element.Add(roi.Root);
            element.WriteTo(writer);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reads the unit from the next NeuronUnit element (the reader may stand on it or before it).
        /// The STA gets its channels with empty averages and the source signal its tick with no
        /// samples. The reader is left on the element's end.
        /// </summary>
        public void Read(XmlReader reader)
        {
            reader.MoveToContent();
            if (reader.NodeType != XmlNodeType.Element || reader.LocalName != elementName)
            {
                if (!reader.ReadToFollowing(elementName))
                {
                    throw new XmlException("No " + elementName + " element found");
                }
            }
            XElement element;
            using (var subtree = reader.ReadSubtree())
            {
                element = XElement.Load(subtree);
            }

            ID = Guid.Parse((string)element.Attribute("ID"));
            State = (enState)Enum.Parse(typeof(enState), (string)element.Attribute("State"));
            RoiIndex = (int)element.Attribute("RoiIndex");
            SensorID = (int)element.Attribute("SensorID");
            Row = (int)element.Attribute("Row");
            Column = (int)element.Attribute("Column");
            NoiseStd = (double)element.Attribute("NoiseStd");
            SDScore = (double)element.Attribute("SDScore");
            AmplitudeSD = (double)element.Attribute("AmplitudeSD");
            RSTD = (double)element.Attribute("RSTD");
            IsoINN = (double)element.Attribute("IsoINN");
            IsoIBg = (double)element.Attribute("IsoIBg");
            Separability = (double)element.Attribute("Separability");
            SNR = (double)element.Attribute("SNR");
            Skewness = (double)element.Attribute("Skewness");
            Kurtosis = (double)element.Attribute("Kurtosis");
            IcaIterations = (int)element.Attribute("IcaIterations");
            IcaConverged = (bool)element.Attribute("IcaConverged");

            Tags = element.Element("Tags").Elements("Tag").Select(x => x.Value).ToList();
            Unmixing = element.Element("Unmixing").Elements("Channel").ToDictionary(
                x => (int)x.Attribute("ID"),
                x => x.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(XmlConvert.ToDouble).ToArray());

            Roi = new SpatialRoi();
            using (var roiReader = element.Element("SpatialRoi").CreateReader())
            {
                Roi.Read(roiReader);
            }

            var sta = element.Element("STA");
            var channels = ((string)sta.Attribute("Channels")).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            STA.Set(channels.ToDictionary(x => int.Parse(x, CultureInfo.InvariantCulture), x => new double[0]),
                (long)sta.Attribute("PreInterval"), (long)sta.Attribute("PostInterval"), (long)sta.Attribute("Tick"));

            SourceSignal.Set(new double[0], (long)element.Element("SourceSignal").Attribute("Tick"));

            var peaks = element.Element("Peaks");
            Peaks.Set(peaks.Elements("Peak").Select(x =>
                new SourcePeak((long)x.Attribute("TimeStamp"), (double)x.Attribute("Amplitude"), (bool)x.Attribute("Include"))).ToList(),
                (long)peaks.Attribute("Tick"), false);
        }

        #endregion
    }
}
