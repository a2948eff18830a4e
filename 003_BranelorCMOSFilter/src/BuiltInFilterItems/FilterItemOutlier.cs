/*
 * Wraps an OutlierFilter with one Sigma threshold. The constructor's filter uses 5, the same
 * number the parameter starts from, and InitializeFilterAlgorithm rebuilds the filter from the
 * current threshold. The threshold is stored as a single double, which is also the only field
 * GetH5DataType lists.
 */
using Branelor.DataStream;
using BranelorFilterLib;
using System;
using System.Collections.Generic;
using System.IO;

namespace Branelor.CMOS.Filter.BuiltInFilterItems
{
  /// <summary>
  /// Unlike the other built-in items, this class is declared without ExportFilterItem.
  /// </summary>
  class FilterItemOutlier : FilterItemBase
  {
    private readonly DoubleParameter threshold;
    public FilterItemOutlier()
    {
      threshold = new DoubleParameter("Sigma", "Defines the threshold above which a sensor is classified as defect.", 5, 0.1, 15, 0.1);
      Filter = new OutlierFilter(5, false);

      Parameters.Add(threshold);
    }

    public override void InitializeFilterAlgorithm()
    {
      Filter = new OutlierFilter(threshold.Value, false);
    }

    public override byte[] ToArray()
    {
      var mem = new MemoryStream();
      new BinaryWriter(mem).Write(threshold.Value);

      return mem.ToArray();
    }

    public override void ToObject(byte[] buffer, int version)
    {
      var reader = new BinaryReader(new MemoryStream(buffer));
      threshold.Value = reader.ReadDouble();
    }
    public override List<Tuple<string, enRawDataType>> GetH5DataType()
    {
      return new List<Tuple<string, enRawDataType>>
      {
        new Tuple<string, enRawDataType>("Threshold", enRawDataType.Double)
      };
    }
  }
}
