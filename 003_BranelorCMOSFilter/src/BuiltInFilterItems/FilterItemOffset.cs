/*
 * Wraps an OffsetFilter that the constructor creates once, with fixed arguments. The item has no
 * parameters, so InitializeFilterAlgorithm leaves that filter as it is. ToArray still writes one
 * Int64 field to match the single Comment entry of GetH5DataType, and ToObject reads nothing back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Branelor.DataStream;
using BranelorFilterLib;

namespace Branelor.CMOS.Filter.BuiltInFilterItems
{
  [ExportFilterItem(
    "Offset",
    "7D82F1E5-495C-4C17-8048-F3DDFC81CB16",
    3,
    (int)enFilterIcons.Bipolar,
    "Intrinsic and Extrinsic sources can introduce systematic errors in the data in form of per pixel offsets. " +
    "This filter removes such offsets by subtracting the mean of each sensor trace.", 
    "Compensates for pixel-offsets",
    "BRANELOR",
    1)]
  public class FilterItemOffset : FilterItemBase
  {
    public FilterItemOffset()
    {
      Filter = new OffsetFilter(0,false);
    }

    /// <summary>
    /// This is empty because there are no settings to rebuild from. The constructor's filter is
    /// used throughout.
    /// </summary>
    public override void InitializeFilterAlgorithm()
    {
    }

    public override byte[] ToArray()
    {
      var mem = new MemoryStream();
      var writer = new BinaryWriter(mem);
      var str = "no Parameter";
      writer.Write(Marshal.StringToHGlobalAnsi(str).ToInt64());
      return mem.ToArray();
    }

    public override void ToObject(byte[] buffer, int version)
    {

    }
    public override List<Tuple<string, enRawDataType>> GetH5DataType()
    {
      return new List<Tuple<string, enRawDataType>>
      { 
        new Tuple<string, enRawDataType>("Comment", enRawDataType.String)
      };
    }
  }
}
