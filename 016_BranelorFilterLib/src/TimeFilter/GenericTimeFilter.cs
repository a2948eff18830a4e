using System;
using System.Collections.Generic;
using Branelor.DataStream;
using Branelor.DspFilterNet;

namespace BranelorFilterLib.TimeFilter
{
    /// <summary>
    /// Filters every sensor trace of a block along time, in place, with an IIR filter of one family
    /// and response type. The sampling rate comes from the block (1e6 / Meta.Tick, Tick in µs). Each
    /// sensor of each region (Meta.Region) keeps its filter state from one <see cref="Apply(DataBlock{double})"/>
    /// to the next, so consecutive chunks of a recording are filtered as one signal per region; a new
    /// instance starts afresh.
    /// </summary>
    public class GenericTimeFilter : IFilter
    {
        private readonly FamilyType family;
        private readonly FilterType type;
        private readonly ParamsNet parameters;
        private readonly Dictionary<Tuple<int, int, int, int>, FilterNet[]> regions = new Dictionary<Tuple<int, int, int, int>, FilterNet[]>();
        private FilterNet design;
        private long tick;

        /// <summary>
        /// Initializes the filter; the design follows with the first block.
        /// </summary>
        /// <param name="family">The filter family, e.g. Butterworth, or Notch.</param>
        /// <param name="type">The response type.</param>
        /// <param name="parameters">Frequency (cut-off or centre, Hz), BandwidthHz (band-pass) and Order;
        /// the sampling rate is taken from each block.</param>
        public GenericTimeFilter(FamilyType family, FilterType type, ParamsNet parameters)
        {
            this.family = family;
            this.type = type;
            this.parameters = new ParamsNet
            {
                Frequency = parameters.Frequency,
                BandwidthHz = parameters.BandwidthHz,
                Order = parameters.Order,
                RippleDb = parameters.RippleDb,
                StopDb = parameters.StopDb
            };
        }

        /// <summary>
        /// Filters every trace in place, continuing from the state of the previous block.
        /// </summary>
        public void Apply(DataBlock<double> source)
        {
            Apply(source, null);
        }

        /// <summary>
        /// Filters every trace in place, continuing from the state of the previous block, and reports
        /// progress from 0 to 100.
        /// </summary>
        /// <exception cref="ArgumentException">The block has no positive Tick.</exception>
        public void Apply(DataBlock<double> source, IProgress<int> progress)
        {
            if (source.Meta.Tick <= 0)
            {
                throw new ArgumentException("The block needs a positive Tick to give the sampling rate.", nameof(source));
            }

            int rows = source.Dims[2];
            int count = source.Dims[1] * rows;
            // Another sampling rate needs another design: start afresh.
            if (design == null || tick != source.Meta.Tick)
            {
                tick = source.Meta.Tick;
                parameters.SampleRate = 1e6 / tick;
                regions.Clear();
                design = new FilterNet(family, type, parameters);
            }

            // Each region is a signal of its own; a region of another sensor count starts afresh.
            Frame region = source.Meta.Region;
            var key = Tuple.Create(region.Left, region.Top, region.Right, region.Bottom);
            FilterNet[] channels;
            if (!regions.TryGetValue(key, out channels) || channels.Length != count)
            {
                channels = new FilterNet[count];
                regions[key] = channels;
            }

            // The filter is designed once; each channel gets its own copy of it with its own state, starting
            // in the steady state of its first sample so that the sensor's DC level enters without a step.
            source.ApplyAlongAxis((trace, col, row) =>
            {
                int i = col * rows + row;
                if (channels[i] == null)
                {
                    channels[i] = new FilterNet(design);
                    channels[i].Reset(trace[0]);
                }
                channels[i].Process(trace);
            }, 0, progress);
        }
    }
}
