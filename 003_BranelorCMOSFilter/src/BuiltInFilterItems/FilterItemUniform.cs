/*
 * Wraps a uniform-kernel spatial convolution as a filter item with an integer width and a
 * border-handling option. InitializeFilterAlgorithm rebuilds the Uniform filter from both
 * settings. The Width property hands that same integer to ISpatialFilterItem callers. Border
 * handling is stored before width, and ToObject reads in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Branelor.DataStream;
using BranelorFilterLib;
using BranelorFilterLib.SpaceFilter;

namespace Branelor.CMOS.Filter.BuiltInFilterItems
{
  [ExportFilterItem(
      "Uniform",
      "AFE236B9-873C-4EE7-922E-3A0E381D72EA",
      2,
      (int)enFilterIcons.Avg,
      "Information contained in the covariance of neighboring pixels can be used to enhance electrical images. This filter convolves each frame with a uniform kernel to" +
      " integrate information from neighboring pixels, enhancing spatial features that match the selected width while suppressing uncorrelated per-pixel noise.",
      "Integrates spatial information through uniform convolution",
      "BRANELOR",
      1)]
  public class FilterItemUniform : FilterItemBase, ISpatialFilterItem
  {
    private readonly IntParameter width;
    private readonly OptionParameter<BorderHandlingMethod> borderHandling;

    public int Width
    {
      // Unlike the Gaussian and unsharp-mask items, no sigma conversion is needed: the parameter
      // is already a whole number, so width 3 reports 3.
      get { return width.Value; }
    }

    public FilterItemUniform()
    {
      borderHandling = new OptionParameter<BorderHandlingMethod>("Border", "Method to handle array borders.", Enum.GetValues(typeof(BorderHandlingMethod)).Cast<BorderHandlingMethod>());
      width = new IntParameter("Width", "Width of the Uniform distribution, higher value increases smoothing.", 1, 1, 5, 1);
      // The filter starts at width 1 with Unassigned border handling. The chosen border method
      // takes effect only once InitializeFilterAlgorithm runs.
      Filter = new Uniform(1, BorderHandlingMethod.Unassigned);

      Parameters.Add(width);
      Parameters.Add(borderHandling);
    }

    public override void InitializeFilterAlgorithm()
    {
      Filter = new Uniform(width.Value, borderHandling.Value);
    }

    public override byte[] ToArray()
    {
      var mem = new MemoryStream();
      var writer = new BinaryWriter(mem);
      // Layout is an Int64 for border handling, then an Int32 width, 12 bytes in all.
      writer.Write(Marshal.StringToHGlobalAnsi(borderHandling.Value.ToString()).ToInt64());
      writer.Write(width.Value);

      return mem.ToArray();
    }

    public override void ToObject(byte[] buffer, int version)
    {
      var reader = new BinaryReader(new MemoryStream(buffer));
      borderHandling.Value = (BorderHandlingMethod)Enum.Parse(typeof(BorderHandlingMethod), Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
      // ReadInt32 pairs with the int that ToArray writes. Reading a double here would take eight
      // bytes and run past the end of the buffer.
      width.Value = reader.ReadInt32();
    }

    public override List<Tuple<string, enRawDataType>> GetH5DataType()
    {
      return new List<Tuple<string, enRawDataType>>
      { new Tuple<string, enRawDataType>("BorderHandling", enRawDataType.String),
        new Tuple<string, enRawDataType>("Width", enRawDataType.UInt32)
      };
    }
  }
}
