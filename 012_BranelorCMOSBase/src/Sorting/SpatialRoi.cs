using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Branelor.CMOS.DeviceSettings;
using Branelor.DataStream;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// A spatial region of interest: a set of sensors, stored 0-based (X = column - 1, Y = row - 1).
    /// The 1-based forms and frames use the chip's grid coordinates. Two ROIs are equal when they
    /// hold the same sensors.
    /// </summary>
    [Serializable]
    public class SpatialRoi
    {
        private const string elementName = "SpatialRoi";
        private const string sensorElementName = "Sensor";

        private readonly HashSet<Point2> sensors = new HashSet<Point2>();

        /// <summary>
        /// Constructor of an empty ROI.
        /// </summary>
        public SpatialRoi()
        {
        }

        /// <summary>
        /// Constructor of a ROI holding the given 0-based sensors.
        /// </summary>
        public SpatialRoi(IEnumerable<Point2> sensors)
        {
            foreach (var sensor in sensors)
            {
                this.sensors.Add(sensor);
            }
        }

        /// <summary>
        /// The number of sensors.
        /// </summary>
        public int SensorCount
        {
            get { return sensors.Count; }
        }

        /// <summary>
        /// Adds a 0-based sensor (a sensor already held is ignored).
        /// </summary>
        public void Add(Point2 sensor)
        {
            sensors.Add(sensor);
        }

        /// <summary>
        /// The 0-based sensors (a copy).
        /// </summary>
        public HashSet<Point2> GetSensors()
        {
            return new HashSet<Point2>(sensors);
        }

        /// <summary>
        /// The sensors in 1-based grid coordinates.
        /// </summary>
        public HashSet<Point2> GetSensors1Based()
        {
            return new HashSet<Point2>(sensors.Select(x => new Point2(x.X + 1, x.Y + 1)));
        }

        /// <summary>
        /// For each sensor frame (1-based, e.g. the recorded ROIs of a chip), the ROI's 1-based sensors
        /// inside it; a frame without any of them gets an empty set.
        /// </summary>
        public Dictionary<int, HashSet<Point2>> GetSensorsPerRoi1Based(Dictionary<int, Frame> frames)
        {
            var sensors1Based = GetSensors1Based();
            return frames.ToDictionary(x => x.Key, x => new HashSet<Point2>(sensors1Based.Where(s => x.Value.Containes(s.X, s.Y))));
        }

        /// <summary>
        /// The part of the ROI inside a 1-based frame.
        /// </summary>
        public SpatialRoi GetRoiInFrame(Frame frame)
        {
            return new SpatialRoi(sensors.Where(x => frame.Containes(x.X + 1, x.Y + 1)));
        }

        /// <summary>
        /// The smallest 1-based frame holding every sensor of the ROI.
        /// </summary>
        public Frame GetMinimalFrameAroundRoi()
        {
            if (sensors.Count == 0)
            {
                throw new InvalidOperationException("An empty ROI has no frame");
            }
            return new Frame(sensors.Min(x => x.X) + 1, sensors.Min(x => x.Y) + 1, sensors.Max(x => x.X) + 1, sensors.Max(x => x.Y) + 1);
        }

        /// <summary>
        /// The fraction of the other ROI's sensors that this ROI holds too: 1 when the other lies fully
        /// inside this one, 0 when they share none (or the other is empty).
        /// </summary>
        public double GetOverlap(SpatialRoi other)
        {
            if (other.sensors.Count == 0)
            {
                return 0;
            }
            return (double)other.sensors.Count(x => sensors.Contains(x)) / other.sensors.Count;
        }

        /// <summary>
        /// The IDs of the ROI's sensors on a chip, ascending.
        /// </summary>
        public List<int> GetChannelIDs(SettingsCMOSMea meaSettings)
        {
            var ids = GetSensors1Based().Select(x => meaSettings.GetSensorInfo(x.X, x.Y).ID).ToList();
            ids.Sort();
            return ids;
        }

        /// <summary>
        /// A new ROI holding the sensors of both.
        /// </summary>
        public static SpatialRoi Merge(SpatialRoi a, SpatialRoi b)
        {
            var merged = new SpatialRoi(a.sensors);
            merged.sensors.UnionWith(b.sensors);
            return merged;
        }

        /// <summary>
        /// Writes the ROI as a SpatialRoi element with a Count attribute and one Sensor element (X, Y,
        /// 0-based) per sensor.
        /// </summary>
        public void Write(XmlWriter writer)
        {
            writer.WriteStartElement(elementName);
            writer.WriteAttributeString("Count", sensors.Count.ToString(CultureInfo.InvariantCulture));
            foreach (var sensor in sensors.OrderBy(x => x.X).ThenBy(x => x.Y))
            {
                writer.WriteStartElement(sensorElementName);
                writer.WriteAttributeString("X", sensor.X.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Y", sensor.Y.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the sensors of the next SpatialRoi element (the reader may stand on it or before it)
        /// into this ROI. The reader is left on the element's end (or on the element if it is empty).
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
            if (reader.IsEmptyElement)
            {
                return;
            }
            while (reader.Read() && !(reader.NodeType == XmlNodeType.EndElement && reader.LocalName == elementName))
            {
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == sensorElementName)
                {
                    sensors.Add(new Point2(XmlConvert.ToInt32(reader.GetAttribute("X")), XmlConvert.ToInt32(reader.GetAttribute("Y"))));
                }
            }
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            var other = obj as SpatialRoi;
            return other != null && sensors.SetEquals(other.sensors);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int hash = sensors.Count;
            foreach (var sensor in sensors)
            {
                hash ^= sensor.GetHashCode();
            }
            return hash;
        }
    }
}
