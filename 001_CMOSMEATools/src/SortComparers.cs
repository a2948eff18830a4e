/*
 * Non-generic comparers that order display strings by the value they stand for rather than
 * alphabetically, parsing each side with the FileViewBase helpers, so "900 kB" sorts before "2
 * MB".
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace CMOS_MEA_Tools
{
    class SizeComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            // A null on either side counts as equal, so nulls get no fixed place in the order.
            if (x == null || y==null)
                return 0;

            var first = FileViewBase.StringToBytes(x.ToString());
            var second = FileViewBase.StringToBytes(y.ToString());

            return first.CompareTo(second);
        }
    }
    class DurationComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x == null || y==null)
                return 0;

            var first = FileViewBase.StringToDuration(x.ToString());
            var second = FileViewBase.StringToDuration(y.ToString());

            return first.CompareTo(second);
        }
    }
    class DateComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            if (x == null || y ==null)
                return 0;

            // Text not in "<date> <time>" form parses to the default DateTime and sorts first.
            var first = FileViewBase.StringToDateTime(x.ToString());
            var second = FileViewBase.StringToDateTime(y.ToString());

            return first.CompareTo(second);
        }
    }
}
