/*
 * Data holder for one axon segment: an ID and a path of real-valued points.
 */
using System;
using System.Collections.Generic;

namespace Branelor.CMOS.Base
{
  public class Segment
  {
    public int ID { get; set; }

    public List<Tuple<double, double>> Path { get; set; }
  }
}
