using System;
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.InstrumentBase;

namespace Branelor.CMOS.DeviceSettings
{
    /// <summary>
    /// CMOS MEA chip types.
    /// </summary>
    public enum enChipType
    {
        /// <summary>256 sensors, 16 x 16.</summary>
        MEA256,
        /// <summary>256 sensors, 16 x 16, high density.</summary>
        MEA256HD,
        /// <summary>1024 sensors, 32 x 32.</summary>
        MEA1K,
        /// <summary>1024 sensors, 32 x 32, high density.</summary>
        MEA1kHD,
        /// <summary>1296 sensors, 36 x 36.</summary>
        MEA1kHDr110,
        /// <summary>4096 sensors, 64 x 64.</summary>
        MEA4kHD,
    }

    /// <summary>
    /// The geometry of a CMOS MEA chip: its type, its sensor frame (1-based columns and rows) and its
    /// sensor site table. Sensor IDs count column by column: ID = (column - 1) * rows + row.
    /// </summary>
    public class SettingsCMOSMea
    {
        private readonly Dictionary<long, InfoSite> sitesByPosition = new Dictionary<long, InfoSite>();

        /// <summary>
        /// Gets the chip type.
        /// </summary>
        public enChipType Type { get; }

        /// <summary>
        /// Gets the frame of all sensors, 1-based and inclusive.
        /// </summary>
        public Frame SensorFrame { get; }

        /// <summary>
        /// Gets the sensor sites by sensor ID.
        /// </summary>
        public Dictionary<int, InfoSite> SensorSiteInfos { get; } = new Dictionary<int, InfoSite>();

        /// <summary>
        /// Initializes the settings of a chip type with its standard sensor frame and site table.
        /// </summary>
        public SettingsCMOSMea(enChipType type) : this(type, GetSensorFrame(type))
        {
        }

        /// <summary>
        /// Initializes the settings of a chip with the given sensor frame. Without a site table one
        /// site per sensor of the frame is made, named "C{column}R{row}".
        /// </summary>
        /// <param name="type">The chip type.</param>
        /// <param name="sensorFrame">The 1-based frame of all sensors.</param>
        /// <param name="sites">The sensor site table, or null.</param>
        public SettingsCMOSMea(enChipType type, Frame sensorFrame, IEnumerable<InfoSite> sites = null)
        {
            Type = type;
            SensorFrame = new Frame(sensorFrame);
            if (sites == null)
            {
                sites = CreateSites(SensorFrame);
            }
            foreach (var site in sites)
            {
                SensorSiteInfos.Add(site.ID, site);
                sitesByPosition[Key(site.GridX, site.GridY)] = site;
            }
        }

        /// <summary>
        /// Gets the standard 1-based sensor frame of a chip type.
        /// </summary>
        public static Frame GetSensorFrame(enChipType type)
        {
            int size;
            switch (type)
            {
                case enChipType.MEA256:
                case enChipType.MEA256HD:
                    size = 16;
                    break;
                case enChipType.MEA1K:
                case enChipType.MEA1kHD:
                    size = 32;
                    break;
                case enChipType.MEA1kHDr110:
                    size = 36;
                    break;
                case enChipType.MEA4kHD:
                    size = 64;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
            return new Frame(1, 1, size, size);
        }

        /// <summary>
        /// Gets the site of a sensor ID, or null if the chip has no such sensor.
        /// </summary>
        public InfoSite GetSensorInfo(int id)
        {
            InfoSite site;
            return SensorSiteInfos.TryGetValue(id, out site) ? site : null;
        }

        /// <summary>
        /// Gets the site at 1-based column x and row y, or null if there is none.
        /// </summary>
        public InfoSite GetSensorInfo(int x, int y)
        {
            InfoSite site;
            return sitesByPosition.TryGetValue(Key(x, y), out site) ? site : null;
        }

        /// <summary>
        /// Gets the index of a sensor in the column-major data of a frame ((column - Left) * Height +
        /// row - Top), or -1 if the sensor is unknown or outside the frame.
        /// </summary>
        public int GetFrameDataIndex(Frame frame, int sensorID)
        {
            var site = GetSensorInfo(sensorID);
            if (site == null || !frame.Containes(site.GridX, site.GridY))
            {
                return -1;
            }
            return (site.GridX - frame.Left) * frame.Height + site.GridY - frame.Top;
        }

        private static IEnumerable<InfoSite> CreateSites(Frame frame)
        {
            for (int x = frame.Left; x <= frame.Right; x++)
            {
                for (int y = frame.Top; y <= frame.Bottom; y++)
                {
                    int id = (x - frame.Left) * frame.Height + y - frame.Top + 1;
                    yield return new InfoSite(id, "C" + x + "R" + y, x, y);
                }
            }
        }

        private static long Key(int x, int y)
        {
            return ((long)x << 32) | (uint)y;
        }
    }
}
