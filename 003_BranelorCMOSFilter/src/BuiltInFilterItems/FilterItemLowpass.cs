/*
 * Wraps a low-pass time filter as a filter item with a family, an order and one cut-off frequency.
 * The constructor registers the three parameters and builds a Butterworth filter at 12000 Hz and
 * order 2, so Filter is set before InitializeFilterAlgorithm rebuilds it with the chosen family.
 * Serialisation and GetH5DataType follow one field order: family, order, cut-off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Branelor.DataStream;
using Branelor.DspFilterNet;
using BranelorFilterLib.TimeFilter;

namespace Branelor.CMOS.Filter.BuiltInFilterItems
{
  [ExportFilterItem(
    "Low-Pass",
    "7BA50366-B03C-4448-9997-1F736334A0ED",
    1,
    (int)enFilterIcons.LowPass,
    "If the sampling frequency is significantly higher than the frequency region of interest, the oversampled data can be used to reduce noise and enhance signal quality. " +
    "This filter attenuates signals with frequencies higher than a given cutoff frequency while allowing low-frequency signals to pass.",
    "Suppresses high frequencies",
    "BRANELOR",
    1)]
  public class FilterItemLowpass : FilterItemBase
  {
    private readonly DoubleParameter cutOffFrequency;
    private readonly IntParameter order;
    private readonly OptionParameter<FamilyType> familyType;

    public FilterItemLowpass()
    {
      // These are the families the Family option offers, the same six as in the high-pass and
      // band-pass items.
      var items = new List<FamilyType> {
        FamilyType.Butterworth,
        FamilyType.ChebyshevI,
        FamilyType.Chebyshev2,
        FamilyType.Elliptic,
        FamilyType.Bessel,
        FamilyType.Legendre
      };

      // The 12000 here is repeated as a literal in the constructor's filter below. If one changes,
      // the other must change with it, or the initial filter disagrees with the displayed value.
      cutOffFrequency = new DoubleParameter("Frequency", "Cut-off frequency of the low-pass filter.", 12000, 1, 50000, 1, "Hz");
      order = new IntParameter("Order", "Order of the Filter.", 2, 1, 4, 1);
      familyType = new OptionParameter<FamilyType>("Family", "Implementation of the Filter", items);
      Filter = new GenericTimeFilter(FamilyType.Butterworth, FilterType.LowPass, new ParamsNet() { Frequency = 12000, Order = 2 });

      Parameters.Add(familyType);
      Parameters.Add(order);
      Parameters.Add(cutOffFrequency);
    }

    public override void InitializeFilterAlgorithm()
    {
      // The filter is rebuilt on every call, with nothing validated first. The family, order and
      // cut-off are taken as they currently stand.
      Filter = new GenericTimeFilter(familyType.Value, FilterType.LowPass, new ParamsNet() { Frequency = cutOffFrequency.Value, Order = order.Value });
    }

    public override byte[] ToArray()
    {
      var mem = new MemoryStream();
      var writer = new BinaryWriter(mem);
      // Layout is an Int64 family, then an Int32 order, then the cut-off as a double, 20 bytes.
      // ToObject must read back in exactly this order.
      writer.Write(Marshal.StringToHGlobalAnsi(familyType.Value.ToString()).ToInt64());
      writer.Write(order.Value);
      writer.Write(cutOffFrequency.Value);

      return mem.ToArray();
    }

    public override void ToObject(byte[] buffer, int version)
    {
      var reader = new BinaryReader(new MemoryStream(buffer));
      familyType.Value = (FamilyType)Enum.Parse(typeof(FamilyType), Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
      order.Value = reader.ReadInt32();
      cutOffFrequency.Value = reader.ReadDouble();
    }
    public override List<Tuple<string, enRawDataType>> GetH5DataType()
    {
      return new List<Tuple<string, enRawDataType>>
      { new Tuple<string, enRawDataType>("FamiliType", enRawDataType.String),
        new Tuple<string, enRawDataType>("Order", enRawDataType.UInt32),
        new Tuple<string, enRawDataType>("CutOffFrequency", enRawDataType.Double)
      };
    }
  }
}
