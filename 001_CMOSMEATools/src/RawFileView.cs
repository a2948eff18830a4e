/*
 * Row view for a raw recording file: adds an Events flag and copies date, duration, event
 * presence, size, software version and chip details from the parsed FileInfo into the display
 * properties.
 */
using static CMOS_MEA_Tools.CmosFileParser;


namespace CMOS_MEA_Tools
{
    internal class RawFileView : FileViewBase
    {
        bool events;

        public bool Events
        {
            get { return events; }
            set
            {
                if (events != value)
                {
                    events = value;
                    OnPropertyChanged();
                }
            }
        }
        
        public RawFileView(string fileName) : base(fileName)
        {
        }

        public override void UpdateForFileInfo(FileInfo fileInfo)
        {
            Date = DateTimeToString(fileInfo.DateTime);
            
            // Without raw-data details only the date is set, ChipInfo carries an error text, and
            // the other fields keep their earlier values.
            if (fileInfo.RawDataFileDetails != null)
            {
                Duration = DurationToString(fileInfo.RawDataFileDetails.Duration);
                Events = fileInfo.RawDataFileDetails.HasEventData;
                Size = BytesToString(fileInfo.RawDataFileDetails.FileSize);
                Version = fileInfo.RawDataFileDetails.SoftwareVersion;
                ChipID = fileInfo.RawDataFileDetails.ChipSerial;
                ChipInfo = fileInfo.RawDataFileDetails.ChipInfo;
            }
            
            else
            {
                ChipInfo = "Error opening file!";
            }
        }
    }
}
