/*
 * View model for one file row. It holds display strings for the file's name, folder, date,
 * duration, size, software version and chip data, and raises PropertyChanged for a property only
 * when its value changes. Subclasses fill these through UpdateForFileInfo from a parsed
 * CmosFileParser.FileInfo. Static helpers convert values to display text and parse that text back,
 * which the sort comparers use to order rows by value.
 */
using static CMOS_MEA_Tools.CmosFileParser;

using Branelor.InstrumentBase;

using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;

namespace CMOS_MEA_Tools
{
    internal abstract class FileViewBase : INotifyPropertyChanged
    {
        string fileName;
        string directory;
        string date;
        string duration;
        string size;
        string version;
        string chipID;
        string chipInfo;

        /// <summary>
        /// Each override copies parsed data into the display properties, so bound views are
        /// notified.
        /// </summary>
        public abstract void UpdateForFileInfo(CmosFileParser.FileInfo fileInfo);

        /// <summary>
        /// The setter is private and only the constructor sets it; the equality check, repeated in
        /// every setter here, keeps repeated assignments from firing notifications.
        /// </summary>
        public string FileName  {
            get { return fileName; }
            private set
            {
                if (fileName != value)
                {
                    fileName = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Directory
        {
            get { return directory; }
            private set
            {
                if (directory != value)
                {
                    directory = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Date
        {
            get { return date; }
            set
            {
                if (date != value)
                {
                    date = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Duration
        {
            get { return duration; }
            set
            {
                if (duration != value)
                {
                    duration = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Size
        {
            get { return size; }
            set
            {
                if (size != value)
                {
                    size = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Version
        {
            get { return version; }
            set
            {
                if (version != value)
                {
                    version = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ChipID
        {
            get { return chipID; }
            set
            {
                if (chipID != value)
                {
                    chipID = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ChipInfo
        {
            get { return chipInfo; }
            set
            {
                if (chipInfo != value)
                {
                    chipInfo = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Plain auto-property: changing it raises no PropertyChanged.
        /// </summary>
        public string FullFileName
        {
            get;set;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The path is split with Path, e.g. C:\data\rec.raw gives FileName rec.raw and Directory
        /// C:\data.
        /// </summary>
        public FileViewBase(string fileName)
        {
            FullFileName = fileName;
            FileName = Path.GetFileName(fileName);
            Directory = Path.GetDirectoryName(fileName);
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters pass no argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Expects text of the form "&lt;date&gt; &lt;time&gt;" with exactly one space; any other
        /// shape returns DateTime's default value. The date is parsed alone and the time's hour,
        /// minute and second are added, dropping fractions. Parsing uses the current culture and
        /// throws on text it cannot read.
        /// </summary>
        public static DateTime StringToDateTime(string date)
        {
            var firstSplit = date.Split(' ');
            if (firstSplit.Length != 2)
                return new DateTime();

            var datePart = DateTime.Parse(firstSplit[0]);
            var timePart = DateTime.Parse(firstSplit[1]);

            datePart = datePart.AddHours(timePart.Hour);
            datePart = datePart.AddMinutes(timePart.Minute);
            datePart = datePart.AddSeconds(timePart.Second);

            return datePart;
        }

        /// <summary>
        /// Parsing is left to Convert.Time; DurationComparer sorts with the result.
        /// </summary>
        public static long StringToDuration(string duration)
        {
            return Branelor.InstrumentBase.Convert.Time(duration);
        }

        /// <summary>
        /// Expects "&lt;number&gt; &lt;unit&gt;" with unit byte, kB, MB or GB and 1024-based
        /// multipliers, e.g. "1.50 GB" gives 1.5 × 1073741824 = 1610612736. Any other shape or unit
        /// gives 0; a number that does not parse throws.
        /// </summary>
        public static long StringToBytes(string fileSize)
        {
            var firstSplit = fileSize.Split(' ');
            if (firstSplit.Length != 2)
                return 0;

            var size = firstSplit[0];
            switch (firstSplit[1])
            {
                case "byte":
                    return long.Parse(size);
                case "kB":
                    return (long)(double.Parse(size) * 1024);
                case "MB":
                    return (long)(double.Parse(size) * Math.Pow(1024, 2));
                case "GB":
                    return (long)(double.Parse(size) * Math.Pow(1024, 3));
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Values under 1,000,000 are formatted in ms. Larger ones are rounded to a whole multiple
        /// of 1,000,000, halves away from zero, then formatted in s, e.g. 2,500,000 becomes
        /// 3,000,000.
        /// </summary>
        public static string DurationToString(long duration)
        {
            string returnString;
            if (duration < 1000000)
            {
                returnString = Branelor.InstrumentBase.Convert.Time(duration, "ms");
            }
            else
            {
                returnString = Branelor.InstrumentBase.Convert.Time(1000000 * (long)Math.Round(duration / 1e6, MidpointRounding.AwayFromZero), "s");
            }

            return returnString;
        }

        /// <summary>
        /// Both parts use the current culture's short formats.
        /// </summary>
        public static string DateTimeToString(DateTime date)
        {
            return date.ToShortDateString() + " " + date.ToShortTimeString();
        }

        /// <summary>
        /// Picks the largest unit with at least one whole unit. 3,221,225,472 gives "3.00 GB" with
        /// two decimals. MB and kB round to whole numbers, so 1,572,864 (1.5 MB) gives "2 MB";
        /// sorting by parsed size sees only this rounded value. Below 1024 the count stays in
        /// bytes.
        /// </summary>
        public static string BytesToString(long fileSize)
        {
            var returnString = fileSize.ToString() + " byte";

            if ((long)(fileSize / Math.Pow(1024, 3)) > 0)
            {
                returnString = (fileSize / Math.Pow(1024, 3)).ToString("0.00") + " GB";
            }
            else if ((long)(fileSize / Math.Pow(1024, 2)) > 0)
            {
                returnString = Math.Round(fileSize / Math.Pow(1024, 2), MidpointRounding.AwayFromZero).ToString() + " MB";
            }
            else if ((long)(fileSize / 1024) > 0)
            {
                returnString = Math.Round(fileSize / 1024.0, MidpointRounding.AwayFromZero).ToString() + " kB";
            }

            return returnString;
        }
    }
}
