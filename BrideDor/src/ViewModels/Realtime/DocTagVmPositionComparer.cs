/*
 * Orders tag view models ascending by the start position their Range reports.
 */
using System;
using System.Collections.Generic;
using MelmeFen.ViewModels.Tags;

namespace BrideDor.ViewModels.Realtime
{
    class DocTagVmPositionComparer : IComparer<DocTagViewModel>
    {
        public int Compare(DocTagViewModel x, DocTagViewModel y)
        {
            var x1 = x as DocTagViewModel;
            var y1 = y as DocTagViewModel;
            // A null on either side, or any exception while reading a start, makes the pair
            // compare equal.
            if (x1 != null && y1 != null)
            {
                int xStart;
                try
                {
                    xStart = x1.Range.GetStart();
                    return xStart.CompareTo(y1.Range.GetStart());
                }
                catch
                {
                    return 0;
                }
            }
            return 0;
        }
    }
}
