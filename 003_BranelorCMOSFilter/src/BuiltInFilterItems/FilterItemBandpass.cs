/*
 * Wraps a band-pass time filter as a configurable filter item with four parameters: family, order,
 * lower corner and upper corner. InitializeFilterAlgorithm turns these into a GenericTimeFilter
 * defined by a centre frequency and a bandwidth. The constructor already builds a Butterworth
 * filter from the starting corner values, so Filter is set before any rebuild. ToArray and
 * ToObject write and read the settings in one fixed order, and GetH5DataType names the same four
 * fields in that order, so all three must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Branelor.DataStream;
using Branelor.DspFilterNet;
using BranelorFilterLib.TimeFilter;

namespace Branelor.CMOS.Filter.BuiltInFilterItems
{
  [ExportFilterItem(
     "Band-Pass",
     "51D922F1-4B28-4F49-B5FF-12D2B8A369AA",
     1,
     (int)enFilterIcons.BandPass,
     "If the frequency region of interest is known a priori, the artefact suppressing high-pass filter and the noise reducing low-pass filter can be applied simultaneously to" +
     " enhance signals in the region between given corner frequencies. ",
     "Accentuates a frequency-band of interest",
     "BRANELOR",
     1)]
  public class FilterItemBandpass : FilterItemBase
  {
    private readonly DoubleParameter highCutOffFrequency;
    private readonly DoubleParameter lowCutOffFrequency;
    private readonly IntParameter order;
    private readonly OptionParameter<FamilyType> familyType;

    public FilterItemBandpass()
    {
      var items = new List<FamilyType> {
        FamilyType.Butterworth,
        FamilyType.ChebyshevI,
        FamilyType.Chebyshev2,
        FamilyType.Elliptic,
        FamilyType.Bessel,
        FamilyType.Legendre
        };

      lowCutOffFrequency = new DoubleParameter("Low-Cut", "Lower corner frequency of the pass-band", 500, 1, 50000, 1, "Hz");
      highCutOffFrequency = new DoubleParameter("High-Cut", "Upper corner frequency of the pass-band", 6000, 1, 50000, 1, "Hz");
      order = new IntParameter("Order", "Order of the Filter.", 2, 1, 4, 1);
      familyType = new OptionParameter<FamilyType>("Family", "Implementation of the Filter", items);
      // The corner pair becomes a centre and a width. With 500 and 6000 Hz, Frequency is (500 +
      // 6000) / 2 = 3250 and BandwidthHz is 6000 - 500 = 5500.
      Filter = new GenericTimeFilter(FamilyType.Butterworth, FilterType.BandPass, new ParamsNet() { Frequency = (lowCutOffFrequency.Value + highCutOffFrequency.Value) / 2, BandwidthHz = highCutOffFrequency.Value - lowCutOffFrequency.Value, Order = order.Value });

      Parameters.Add(familyType);
      Parameters.Add(order);
      Parameters.Add(lowCutOffFrequency);
      Parameters.Add(highCutOffFrequency);
    }

    public override void InitializeFilterAlgorithm()
    {
      // A zero or negative bandwidth is refused with a warning. The early return leaves the
      // previously built Filter in place, so the item keeps its last accepted settings.
      if (highCutOffFrequency.Value - lowCutOffFrequency.Value <= 0)
      {
        MessageBox.Show("High-Cut must be greater than Low-Cut", "Invalid Setting", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }

      Filter = new GenericTimeFilter(familyType.Value, FilterType.BandPass, new ParamsNet() { Frequency = (lowCutOffFrequency.Value + highCutOffFrequency.Value) / 2, BandwidthHz = highCutOffFrequency.Value - lowCutOffFrequency.Value, Order = order.Value });
    }

    public override byte[] ToArray()
    {
      // Layout is an Int64 for the family, an Int32 order, then the low and high corners as
      // doubles, 28 bytes in all. ToObject reads exactly this sequence.
      var mem = new MemoryStream();
      var writer = new BinaryWriter(mem);

      writer.Write(Marshal.StringToHGlobalAnsi(familyType.Value.ToString()).ToInt64());
      writer.Write(order.Value);
      writer.Write(lowCutOffFrequency.Value);
      writer.Write(highCutOffFrequency.Value);

      return mem.ToArray();
    }

    public override void ToObject(byte[] buffer, int version)
    {
      var reader = new BinaryReader(new MemoryStream(buffer));
      familyType.Value = (FamilyType)Enum.Parse(typeof(FamilyType), Marshal.PtrToStringAnsi(new IntPtr(reader.ReadInt64())));
      order.Value = reader.ReadInt32();
      var low = reader.ReadDouble();
      var high = reader.ReadDouble();
      // The bound that keeps High-Cut above Low-Cut at each step goes first, so a load never
      // passes an invalid pair, whose rebuild would show the warning.
      if (low >= highCutOffFrequency.Value) highCutOffFrequency.Value = high;
      lowCutOffFrequency.Value = low;
      highCutOffFrequency.Value = high;
    }
    public override List<Tuple<string, enRawDataType>> GetH5DataType()
    {
      return new List<Tuple<string, enRawDataType>>
      { new Tuple<string, enRawDataType>("FamiliType", enRawDataType.String),
        new Tuple<string, enRawDataType>("Order", enRawDataType.UInt32),
        new Tuple<string, enRawDataType>("LowCutOffFrequency", enRawDataType.Double),
        new Tuple<string, enRawDataType>("HighCutOffFrequency", enRawDataType.Double)
      };
    }
  }
}
