/*
 * Wraps a notch time filter with a single parameter, the centre frequency to remove. Both the
 * constructor and InitializeFilterAlgorithm build a GenericTimeFilter of the Notch family and type
 * from that frequency alone, so the first filter already uses the starting value of 50 Hz.
 * Settings are stored as one double.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Branelor.DataStream;
using Branelor.DspFilterNet;
using BranelorFilterLib.TimeFilter;

namespace Branelor.CMOS.Filter.BuiltInFilterItems
{
  [ExportFilterItem(
      "Notch",
      "A11CD151-0464-40B4-81C0-D4F40DD9F2F9",
      1,
      (int)enFilterIcons.Notch,
      "Signals contaminated with sinusoids of a known frequency can be recovered by selectively eliminating the frequency from the signal spectrum. This filter" +
      " attenuates a given frequency while allowing other frequencies to pass unaltered.",
      "Filters out a distinct frequency",
      "BRANELOR",
      1)]
  public class FilterItemNotch : FilterItemBase
  {
    private readonly DoubleParameter cutOffFrequency;

    public FilterItemNotch()
    {
      cutOffFrequency = new DoubleParameter("Frequency", "Centre frequency of the notch filter.", 50, 1, 50000, 1, "Hz");
      Filter = new GenericTimeFilter(FamilyType.Notch, FilterType.Notch, new ParamsNet() { Frequency = cutOffFrequency.Value });

      Parameters.Add(cutOffFrequency);
    }

    public override void InitializeFilterAlgorithm()
    {
      // Only Frequency is set on ParamsNet. Order and bandwidth keep whatever ParamsNet holds by
      // default.
      Filter = new GenericTimeFilter(FamilyType.Notch, FilterType.Notch, new ParamsNet() {Frequency = cutOffFrequency.Value});
    }

    public override byte[] ToArray()
    {
      var mem = new MemoryStream();
      new BinaryWriter(mem).Write(cutOffFrequency.Value);

      return mem.ToArray();
    }

    public override void ToObject(byte[] buffer, int version)
    {
      var reader = new BinaryReader(new MemoryStream(buffer));
      // The buffer holds just the 8-byte frequency, and version is not consulted.
      cutOffFrequency.Value = reader.ReadDouble();
    }

    public override List<Tuple<string, enRawDataType>> GetH5DataType()
    {
      return new List<Tuple<string, enRawDataType>>
      {
        new Tuple<string, enRawDataType>("CutOffFrequency", enRawDataType.Double)
      };
    }
  }
}
