/*
 * Holds summary details of a recording file, with defaults so that a new instance has empty
 * strings, zero numbers and a fixed date rather than nulls.
 */
using Branelor.Hdf5.FileIO;
using System;

namespace CMOS_MEA_Tools
{
    public class FileDetails
    {
        public string FileName { get; set; }
        public DateTime DateTime { get; set; }
        public long Duration { get; set; }
        public bool HasEventData { get; set; }
        public long FileSize { get; set; }
        public string SoftwareVersion { get; set; }
        public string ChipSerial { get; set; }
        public string ChipInfo { get; set; }
        public bool IsRawDataFile { get; set; }

        public FileDetails()
        {
            // The empty FileName set here is what FileInfo.FileStructureAnalyzed tests to tell
            // whether a file has been read yet.
            DateTime = new DateTime(2015, 1, 1);
            Duration = 0;
            FileName = "";
            FileSize = 0;
            ChipSerial = "";
            ChipInfo = "";
            HasEventData = false;
            IsRawDataFile = false;
            SoftwareVersion = "";
        }

    }
}
