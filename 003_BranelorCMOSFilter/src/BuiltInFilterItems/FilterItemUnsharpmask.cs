/*
 * Wraps a Laplacian spatial filter, presented as an unsharp mask, with a sigma and a
 * border-handling option. InitializeFilterAlgorithm rebuilds the Laplacian from both settings.
 * Width converts sigma to a whole-pixel extent for ISpatialFilterItem callers, using the same rule
 * as the Gaussian item. Settings are stored as border handling then sigma.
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
    "Unsharp Mask",
    "FC8BA6B9-FC83-4539-949B-8BC91E7B7710",
    2,
    (int)enFilterIcons.Unsharp,
    "Large spatial fluctuations can conceal small local features from visual inspection and automated detection. This filter attenuates large scale spatial fluctuations" +
    " by subtracting a gaussian-kernel smoothed mask from each frame, enhancing features smaller than a given width.",
    "Attenuates large spatial fluctuations",
    "BRANELOR",
    1)]
  public class FilterItemUnsharpmask : FilterItemBase, ISpatialFilterItem
  {
    private readonly DoubleParameter width;
    private readonly OptionParameter<BorderHandlingMethod> borderHandling;

    public int Width
    {
      // The extent is four sigmas rounded up: sigma 0.5 gives 2, and sigma 2.2 gives ceil(8.8) =
      // 9.
      get { return (int)Math.Ceiling(4 * width.Value); }
    }

    public FilterItemUnsharpmask()
    {
      borderHandling = new OptionParameter<BorderHandlingMethod>("Border", "Method to handle array borders.", Enum.GetValues(typeof(BorderHandlingMethod)).Cast<BorderHandlingMethod>());
      width = new DoubleParameter("Sigma", "Width of the unsharp mask, lower value increases sharpening .", 0.5, 0.1, 5, 0.1);
      // The filter starts from sigma 0.5 and Unassigned border handling. The selected border
      // method is applied only when InitializeFilterAlgorithm runs.
      Filter = new Laplacian(0.5, BorderHandlingMethod.Unassigned);

      Parameters.Add(width);
      Parameters.Add(borderHandling);
    }

    public override void InitializeFilterAlgorithm()
    {
      Filter = new Laplacian(width.Value, borderHandling.Value);
    }

    public override byte[] ToArray()
    {
      var mem = new MemoryStream();
      var writer = new BinaryWriter(mem);
      // Layout is an Int64 for border handling, then sigma as a double, 16 bytes. ToObject must
      // read them back in this order.
      writer.Write(Marshal.StringToHGlobalAnsi(borderHandling.Value.ToString()).ToInt64());
      writer.Write(width.Value);

      return mem.ToArray();
    }

    public override void ToObject(byte[] buffer, int version)
    {
      var reader = new BinaryReader(new MemoryStream(buffer));
      borderHandling.Value = (BorderHandlingMethod)Enum.Parse(typeof(BorderHandlingMethod), Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
      width.Value = reader.ReadDouble();
    }
    public override List<Tuple<string, enRawDataType>> GetH5DataType()
    {
      return new List<Tuple<string, enRawDataType>>
      { new Tuple<string, enRawDataType>("BorderHandling", enRawDataType.String),
        new Tuple<string, enRawDataType>("Width", enRawDataType.Double)
      };
    }
  }
}
