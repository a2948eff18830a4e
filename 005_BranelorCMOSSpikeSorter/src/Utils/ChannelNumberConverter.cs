/*
 * Turns 1-based linear sensor indices into row and column, counting down each column of the
 * reference frame's height before moving to the next; also maps ROI sensors to a sorted list of
 * channel IDs through the MEA settings.
 */
using System.Collections.Generic;
using System.Linq;
using Branelor.CMOS.Base;
using Branelor.CMOS.DeviceSettings;
using Branelor.DataStream;

namespace Branelor.CMOS.SpikeSorter.Utils
{
    public class ChannelNumberConverter
    {
        private readonly Frame referenceFrame;

        public ChannelNumberConverter(Frame referenceFrame)
        {
            this.referenceFrame = referenceFrame;
        }

        public class ChannelNumber
        {
            public bool ZeroBasedRowCol { get; }

            public int Index { get; set; }

            public int Row { get; set; }

            public int Column { get; set; }

            public ChannelNumber(bool zeroBasedRowCol)
            {
                ZeroBasedRowCol = zeroBasedRowCol;
            }
        }

        public ChannelNumber GetRowColInDataBlock(int index, Frame region)
        {
            int rows = referenceFrame.Height;
            ChannelNumber rowcol = new ChannelNumber(true);
            rowcol.Index = index;
            // With height 64 and index 130, the sensor column is 129/64+1 = 3 and the row 129%64+1
            // = 2; region Left 3 and Top 2 shift these to column 0 and row 0.
            rowcol.Column = (index - 1) / rows - region.Left + 1;
            rowcol.Row = (index - 1) % rows - region.Top + 1;

            return rowcol;
        }

        /// <summary>
        /// Same arithmetic without a region offset, giving the 1-based sensor row and column.
        /// </summary>
        public ChannelNumber GetRowColOnSensor(int index)
        {
            int rows = referenceFrame.Height;
            ChannelNumber rowcol = new ChannelNumber(false);
            rowcol.Index = index;
            rowcol.Column = (index - 1) / rows + 1;
            rowcol.Row = (index - 1) % rows + 1;

            return rowcol;
        }

        public static List<int> GetChannelIDs(SpatialRoi roi, SettingsCMOSMea meaSettings)
        {
            return GetChannelIDsFrom1BasedSensors(roi.GetSensors1Based(), meaSettings);
        }

        public static List<int> GetChannelIDsFrom1BasedSensors(HashSet<Point2> sensors1Based, SettingsCMOSMea meaSettings)
        {
            // Sorted ascending; sensors sharing an ID keep each occurrence.
            List<int> ids = sensors1Based.Select(x => meaSettings.GetSensorInfo(x.X, x.Y).ID).ToList();
            ids.Sort();
            return ids;
        }
    }
}
