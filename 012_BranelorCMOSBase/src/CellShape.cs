/*
 * Data holder pairing a cell ID with a real-valued soma centre and an axon made of segments.
 */
using System;
using System.Collections.Generic;

namespace Branelor.CMOS.Base
{
  public class CellShape
  {
    public int ID { get; private set; }

    public Tuple<double, double> SomaCenter { get; private set; }

    public List<Segment> Axon { get; private set; }
  }
}
