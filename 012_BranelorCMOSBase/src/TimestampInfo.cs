using System.Collections.Generic;

namespace Branelor.CMOS.Base
{
  public class TimeStampInfo
  {
    /// <summary>
    /// The parameterless constructor sets the shared Invalid instance here, so this is never null
    /// after default construction.
    /// </summary>
    public TimestampSourceInfo SourceInfo { get; set; }

    public List<long> TimeStamps { get; set; }

    public TimeStampInfo()
    {
      SourceInfo = TimestampSourceInfo.Invalid;
      TimeStamps = new List<long>();
    }

    public TimeStampInfo(TimestampSourceInfo sourceInfo)
    {
      SourceInfo = sourceInfo;
      TimeStamps = new List<long>();
    }

    /// <summary>
    /// The passed list is stored as given, not copied, so later changes by the caller show up here.
    /// </summary>
    public TimeStampInfo(TimestampSourceInfo sourceInfo, List<long> timeStamps)
    {
      SourceInfo = sourceInfo;
      TimeStamps = timeStamps;
    }
  }
}
