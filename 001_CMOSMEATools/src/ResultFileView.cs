/*
 * Row view for an analysis result file: adds flags for whether the file holds raw data, spikes,
 * STAs and units, and fills them along with the shared display fields from the parsed FileInfo.
 * Every setter notifies only on a change, so calling UpdateForFileInfo again with the same data
 * raises no events.
 */
using static CMOS_MEA_Tools.CmosFileParser;

namespace CMOS_MEA_Tools
{
    internal class ResultFileView : FileViewBase
    {
        bool rawData;
        bool spikes;
        bool stAs;
        bool units;

        public bool RawData
        {
            get { return rawData; }
            set
            {
                if (rawData != value)
                {
                    rawData = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool Spikes
        {
            get { return spikes; }
            set
            {
                if (spikes != value)
                {
                    spikes = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool STAs
        {
            get { return stAs; }
            set
            {
                if (stAs != value)
                {
                    stAs = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool Units
        {
            get { return units; }
            set
            {
                if (units != value)
                {
                    units = value;
                    OnPropertyChanged();
                }
            }
        }
        
        public ResultFileView(string fileName) : base(fileName)
        {
        }

        public override void UpdateForFileInfo(FileInfo fileInfo)
        {
            Date = DateTimeToString(fileInfo.DateTime);
            // The content flags come from FileInfo itself, so they are set even when raw-data
            // details are missing.
            RawData = fileInfo.HasRawData;
            Spikes = fileInfo.HasSpikes;
            STAs = fileInfo.HasSTAs;
            Units = fileInfo.HasUnits;

            
            // Duration, size, version and chip fields need the raw-data details; without them
            // ChipInfo shows an error text and the rest keep their prior values.
            if (fileInfo.RawDataFileDetails != null)
            {
                Duration = DurationToString(fileInfo.RawDataFileDetails.Duration);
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
