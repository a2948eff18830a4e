using System;
using System.Collections.Generic;

namespace Branelor.CMOS.Base
{
    /// <summary>
    /// The footprint of a neuron on the chip: where its soma sits and the paths of its axons, each
    /// axon made of segments with the speed a spike travels along them. Positions are 1-based grid
    /// coordinates (column, row); paths may fall between sensors.
    /// </summary>
    public class NeuronFootprint
    {
        /// <summary>
        /// A branch of the axon: its segments by segment ID (from 1).
        /// </summary>
        public class Axon
        {
            /// <summary>
            /// The axon's ID (from 1).
            /// </summary>
            public int ID { get; set; }

            /// <summary>
            /// The segments by ID (from 1).
            /// </summary>
            public Dictionary<int, AxonSegment> Segments { get; } = new Dictionary<int, AxonSegment>();
        }

        /// <summary>
        /// A piece of an axon: its raw path (<see cref="Segment.Path"/>, e.g. the sensors where the
        /// spike was found in time order), the smoothed path and the conduction velocity along it.
        /// </summary>
        public class AxonSegment : Segment
        {
            /// <summary>
            /// The smoothed path (column, row).
            /// </summary>
            public List<Tuple<double, double>> SmoothedPath { get; set; } = new List<Tuple<double, double>>();

            /// <summary>
            /// The speed of a spike along the segment (0: unknown).
            /// </summary>
            public double ConductionVelocity { get; set; }

            /// <summary>
            /// Constructor of a segment without path.
            /// </summary>
            public AxonSegment()
            {
                Path = new List<Tuple<double, double>>();
            }
        }

        /// <summary>
        /// The ID of the unit the footprint belongs to.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// The sensor (column, row) of the soma.
        /// </summary>
        public Tuple<int, int> SomaCenter { get; set; }

        /// <summary>
        /// The axons by ID (from 1); empty if none was found.
        /// </summary>
        public Dictionary<int, Axon> Axons { get; } = new Dictionary<int, Axon>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">The unit's ID.</param>
        /// <param name="somaCenter">The sensor (column, row) of the soma.</param>
        public NeuronFootprint(int id, Tuple<int, int> somaCenter)
        {
            ID = id;
            SomaCenter = somaCenter;
        }
    }
}
