/*
 * Holds the limits on how many units a region may contain and clamps an estimated count to them.
 * The lower bound always applies; the upper bound is either a fixed maximum or is derived from
 * channel count, sensor area and cell density.
 */
using System;
using Branelor.CMOS.SpikeSorter.Settings;

namespace Branelor.CMOS.SpikeSorter.MatlabPorts
{
    public class UnitsPerRoiBoundProvider
    {
        public int MinNumberUnits { get; set; }

        public int MaxNumberUnits { get; set; }

        public int CellDensity { get; set; }

        public SettingsSorterGeneral.enUnitUpperBoundSource BoundSource { get; set; }

        public int SensorArea { get; set; }

        public UnitsPerRoiBoundProvider()
        {
            MinNumberUnits = 5;
            MaxNumberUnits = 30;
            CellDensity = 2000;
            BoundSource = SettingsSorterGeneral.enUnitUpperBoundSource.Absolute;
            SensorArea = 256;
        }

        public UnitsPerRoiBoundProvider(SettingsSorterGeneral settings, int sensorArea)
        {
            MinNumberUnits = settings.UnitsPerRoiLowerBound;
            MaxNumberUnits = settings.UnitsPerRoiUpperBound;
            CellDensity = settings.UnitsPerRoiCellDensity;
            BoundSource = settings.UnitsPerRoiUpperBoundSource;
            SensorArea = sensorArea;
        }

        public int RestrictToBounds(int estimate, int numChannels)
        {
            // The lower bound is applied first, so an upper bound below MinNumberUnits still wins.
            estimate = Math.Max(MinNumberUnits, estimate);

            if (BoundSource == SettingsSorterGeneral.enUnitUpperBoundSource.FromDensity)
            {
                // The density bound is channels × SensorArea × CellDensity / 1e6, and the cast
                // truncates the minimum; for example, 20 × 256 × 2000 / 1e6 = 10.24, which caps an
                // estimate of 15 at 10.
                estimate = (int)Math.Min(numChannels * SensorArea * CellDensity / 1e6, (double)estimate);
            }
            else
            {
                estimate = Math.Min(MaxNumberUnits, estimate);
            }

            return estimate;
        }
    }
}
