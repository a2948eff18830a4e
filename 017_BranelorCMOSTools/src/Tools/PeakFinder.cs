using System;
using System.Collections.Generic;
using Branelor.CMOS.DeviceSettings;

namespace Branelor.CMOS.Tools
{
    /// <summary>
    /// Finds the sensors with peak activity: the spike counts are smoothed over the chip with a Gaussian
    /// of <see cref="SettingsPeakFinder.SpatialFilterSmoothing"/> sensors, and a sensor is selected where
    /// the smoothed activity has a local maximum (8 neighbours) and the sensor itself has at least
    /// <see cref="SettingsPeakFinder.MinimumSpikes"/> spikes.
    /// </summary>
    public class PeakFinder
    {
        /// <summary>
        /// Gets the settings used by <see cref="Process"/>.
        /// </summary>
        public SettingsPeakFinder Settings { get; private set; }

        /// <summary>
        /// Sets the chip layout that places the sensors.
        /// </summary>
        public SettingsCMOSMea SettingsCMosMea { private get; set; }

        /// <summary>
        /// Initializes a peak finder with default settings.
        /// </summary>
        public PeakFinder()
        {
            Settings = new SettingsPeakFinder("SettingsPeakFinder");
        }

        /// <summary>
        /// Selects the sensors with peak activity.
        /// </summary>
        /// <param name="spikeCounts">Spike count per sensor ID.</param>
        /// <returns>The selected sensor IDs in ascending order; empty without a chip layout.</returns>
        public List<int> Process(Dictionary<int, int> spikeCounts)
        {
            var selected = new List<int>();
            var mea = SettingsCMosMea;
            if (mea == null || spikeCounts == null)
            {
                return selected;
            }
            var frame = mea.SensorFrame;
            int width = frame.Width;
            int height = frame.Height;
            var counts = new double[width, height];
            foreach (var entry in spikeCounts)
            {
                var site = mea.GetSensorInfo(entry.Key);
                if (site != null && frame.Containes(site.GridX, site.GridY))
                {
                    counts[site.GridX - frame.Left, site.GridY - frame.Top] = entry.Value;
                }
            }
            var activity = Smooth(counts, (double)Settings.SpatialFilterSmoothing);

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (counts[x, y] >= Settings.MinimumSpikes && counts[x, y] > 0 && IsLocalMaximum(activity, x, y))
                    {
                        var site = mea.GetSensorInfo(x + frame.Left, y + frame.Top);
                        if (site != null)
                        {
                            selected.Add(site.ID);
                        }
                    }
                }
            }
            selected.Sort();
            return selected;
        }

        /// <summary>
        /// A maximum of its 3x3 neighbourhood; of equal neighbours only the first in column-major order counts.
        /// </summary>
        private static bool IsLocalMaximum(double[,] map, int x, int y)
        {
            double value = map[x, y];
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    int nx = x + dx;
                    int ny = y + dy;
                    if ((dx == 0 && dy == 0) || nx < 0 || ny < 0 || nx >= map.GetLength(0) || ny >= map.GetLength(1))
                    {
                        continue;
                    }
                    bool before = dx < 0 || (dx == 0 && dy < 0);
                    if (map[nx, ny] > value || (before && map[nx, ny] == value))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Gaussian-weighted sum over the neighbourhood (separable, cut at 3 sigma, zero outside the chip).
        /// </summary>
        private static double[,] Smooth(double[,] map, double sigma)
        {
            if (!(sigma > 0))
            {
                return map;
            }
            int radius = (int)Math.Ceiling(3 * sigma);
            var kernel = new double[2 * radius + 1];
            for (int k = -radius; k <= radius; k++)
            {
                kernel[k + radius] = Math.Exp(-0.5 * k * k / (sigma * sigma));
            }
            int width = map.GetLength(0);
            int height = map.GetLength(1);
            var rows = new double[width, height];
            var result = new double[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    double sum = 0;
                    for (int k = -radius; k <= radius; k++)
                    {
                        if (x + k >= 0 && x + k < width)
                        {
                            sum += kernel[k + radius] * map[x + k, y];
                        }
                    }
                    rows[x, y] = sum;
                }
            }
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    double sum = 0;
                    for (int k = -radius; k <= radius; k++)
                    {
                        if (y + k >= 0 && y + k < height)
                        {
                            sum += kernel[k + radius] * rows[x, y + k];
                        }
                    }
                    result[x, y] = sum;
                }
            }
            return result;
        }
    }
}
