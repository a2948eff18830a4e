/*
 * Wraps a Gaussian spatial convolution as a filter item with a sigma and a border-handling option.
 * InitializeFilterAlgorithm rebuilds the Gaussian from both settings. The Width property turns
 * sigma into a whole-pixel extent for callers that see the item as an ISpatialFilterItem. Settings
 * are stored as border handling then sigma, and read back in that order.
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
    "Gaussian",
    "24A41A1F-007F-4925-968A-285A65C75CCC",
    2,
    (int)enFilterIcons.Gauss,
    "Information contained in the covariance of neighboring pixels can be used to enhance electrical images. This filter convolves each frame with a Gaussian kernel to" +
    " integrate information from neighbouring pixels, enhancing spatial features that match the selected width while suppressing uncorrelated per-pixel noise.",
    "Reduces noise through Gaussian Convolution",
    "BRANELOR",
    1)]
  public class FilterItemGaussian : FilterItemBase, ISpatialFilterItem
  {
    private readonly DoubleParameter width;
    private readonly OptionParameter<BorderHandlingMethod> borderHandling;

    public int Width
    {
      // The extent is four sigmas rounded up: sigma 0.5 gives 2, and sigma 1.3 gives ceil(5.2) =
      // 6.
      get { return (int)Math.Ceiling(width.Value * 4.0); }
    }

    public FilterItemGaussian()
    {
      // Every BorderHandlingMethod value is offered. The constructor's filter still starts with
      // Unassigned until InitializeFilterAlgorithm applies the chosen value.
      borderHandling = new OptionParameter<BorderHandlingMethod>("Border", "Method to handle array borders.", Enum.GetValues(typeof(BorderHandlingMethod)).Cast<BorderHandlingMethod>());
      width = new DoubleParameter("Sigma", "Width of the Gaussian, higher value increases smoothing.", 0.5, 0.1, 5, 0.1);
      Filter = new Gaussian(0.5 ,BorderHandlingMethod.Unassigned);

      Parameters.Add(width);
      Parameters.Add(borderHandling);
      UpdatePreview();
    }

    public override void InitializeFilterAlgorithm()
    {
      Filter = new Gaussian(width.Value, borderHandling.Value);
    }

    public override byte[] ToArray()
    {
      var mem = new MemoryStream();
      var writer = new BinaryWriter(mem);
      // Layout is an Int64 for border handling, then sigma as a double, 16 bytes in all. ToObject
      // reads them in the same order, so the two must change together.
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
