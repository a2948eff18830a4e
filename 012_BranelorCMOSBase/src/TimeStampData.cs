/*
 * Pairs a source unit with its list of time stamps; without a source it falls back to the shared
 * UnitInfo.Invalid instance.
 */
using System.Collections.Generic;

namespace Branelor.CMOS.Base
{
  public class TimeStampData
  {
    public UnitInfo SourceInfo { get; set; }

    public List<long> TimeStamps { get; set; }

    public TimeStampData()
    {
      SourceInfo = UnitInfo.Invalid;
      TimeStamps = new List<long>();
    }

    public TimeStampData(UnitInfo sourceInfo)
    {
      SourceInfo = sourceInfo;
      TimeStamps = new List<long>();
    }

    public TimeStampData(UnitInfo sourceInfo, List<long> timeStamps)
    {
      SourceInfo = sourceInfo;
      // The list is stored by reference, so the caller and this object share it.
      TimeStamps = timeStamps;
    }
  }
}
