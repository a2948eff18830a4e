/*
 * Wraps a high-pass time filter as a filter item with a family, an order and one cut-off
 * frequency. The constructor registers the three parameters and builds a Butterworth filter at 300
 * Hz and order 2, so Filter is set before InitializeFilterAlgorithm rebuilds it from the chosen
 * family. ToArray, ToObject and GetH5DataType share one field order: family, order, cut-off.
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
     "High-Pass",
     "6E515963-93B5-4946-853A-C769AF7A88A4",
     1,
     (int)enFilterIcons.HighPass,
     "Large scale low frequency signal modulations can conceal high frequency components from visual inspection and automated detection." +
     " This filter attenuates signals with frequencies lower than a given cutoff frequency while allowing high-frequency signals to pass.",
     "Suppresses low frequencies",
     "BRANELOR",
     1)]
  public class FilterItemHighpass : FilterItemBase
  {
    private readonly DoubleParameter cutOffFrequency;
    private readonly IntParameter order;
    private readonly OptionParameter<FamilyType> familyType;

    public FilterItemHighpass()
    {
      // These are the families the Family option offers. The band-pass and low-pass items offer
      // the same six.
      var items = new List<FamilyType> {
        FamilyType.Butterworth,
        FamilyType.ChebyshevI,
        FamilyType.Chebyshev2,
        FamilyType.Elliptic,
        FamilyType.Bessel,
        FamilyType.Legendre
      };

      // The 300 here must stay equal to the Frequency hard-coded in the constructor's filter
      // below. Otherwise the starting filter and the shown value differ until the next rebuild.
      cutOffFrequency = new DoubleParameter("Frequency", "Cut-off frequency of the high-pass filter.", 300, 0.1, 10000, 1, "Hz");
      order = new IntParameter("Order", "Order of the Filter.", 2, 1, 4, 1);
      familyType = new OptionParameter<FamilyType>("Family", "Implementation of the Filter", items);
      Filter = new GenericTimeFilter(FamilyType.Butterworth, FilterType.HighPass , new ParamsNet() { Frequency = 300, Order = 2 });

      Parameters.Add(familyType);
      Parameters.Add(order);
      Parameters.Add(cutOffFrequency);
    }

    public override void InitializeFilterAlgorithm()
    {
      // With a single frequency there is no pair to check, unlike the band-pass item, so the
      // filter is rebuilt without any condition.
      Filter = new GenericTimeFilter(familyType.Value, FilterType.HighPass, new ParamsNet() { Frequency = cutOffFrequency.Value, Order = order.Value });
    }

    public override byte[] ToArray()
    {
      var mem = new MemoryStream();
      var writer = new BinaryWriter(mem);
      // Layout is an Int64 family, an Int32 order and a double cut-off, 20 bytes in all. ToObject
      // reads the same sequence back.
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
