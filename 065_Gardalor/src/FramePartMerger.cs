/*
 * Turns a list of frame parts into a time-ordered schedule of archive intervals. BuildTimedParts
 * sorts the caller's list in place by link timestamp. It then puts a window of plus or minus
 * PlusMinusTimeAccuracy around each timestamp, splits overlaps between neighbouring windows at
 * their midpoint, joins runs from the same source that lie less than a second apart, and drops
 * spans that are too short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Gardalor.Archiving;

public class FramePartMerger
{
    /// <summary>
    /// Each interval gets a fresh Guid, so two parts with equal timestamps still produce distinct
    /// intervals. An empty list yields an empty result.
    /// </summary>
    public static List<ArchiveInterval> BuildTimedParts(List<FramePartWithReqId> parts )
    {
        HeapSort(parts );

        List<ArchiveInterval> s = new List<ArchiveInterval>();
        foreach (FramePartWithReqId fpWithId in parts )
        {
            ArchiveInterval par = new ArchiveInterval(fpWithId.Link.srcid,
                fpWithId.Link.timestmp - FrameTimeSettings.PlusMinusTimeAccuracy,
                fpWithId.Link.timestmp + FrameTimeSettings.PlusMinusTimeAccuracy,
                Guid.NewGuid());
            s.Add(par );
        }

        ResolveOverlaps(s );

        return RemoveDuplicates(s );
    }

    /// <summary>
    /// Sorts ascending by Link.timestmp using a max-heap, and the sort is not stable. Lists with
    /// zero or one element skip both loops. For a count of 5, heap building starts at index 1.
    /// </summary>
    public static void HeapSort(List<FramePartWithReqId> a )
    {
        int i;
        int arrayLen = a.Count;
        // Build max heap
        i = arrayLen / 2 - 1;
        for (; i >= 0; i--)
        {
            siftDown(a, i, arrayLen );
        }
        // Take el from the max heap and build the sorted array
        i = arrayLen - 1;
        for (; i >= 1; i--)
        {
            FramePartWithReqId temp = a [0];
            a [0] = a [i];
            a [i] = temp;
            siftDown(a, 0, i );
        }
    }

    /// <summary>
    /// Sifts the element at start down within the first count items. On equal child timestamps the
    /// right child is chosen, and the sift stops as soon as the parent is not older than its larger
    /// child.
    /// </summary>
    private static void siftDown(List<FramePartWithReqId> a, int start, int count )
    {
        bool finished = false;
        while (start * 2 + 1 < count && !finished )
        {
            int child;
            if (start * 2 + 1 == count - 1)
            {
                child = start * 2 + 1;
            }
            else if (( a [start * 2 + 1].Link).timestmp > ( a [start * 2 + 2].Link).timestmp)
            {
                child = start * 2 + 1;

            }
            else
            {
                child = start * 2 + 2;
            }
            if (( a [start].Link).timestmp < ( a [child].Link).timestmp)
            {
                FramePartWithReqId temp = a [start];
                a [start] = a [child];
                a [child] = temp;
                start = child;
            }
            else
            {
                finished = true;
            }
        }
    }

    /// <summary>
    /// Runs over neighbours in list order whatever their source. For example, cur ending at 1.000 s
    /// and next starting at 0.600 s overlap by 4,000,000 ticks, so cur ends at 1.000 s minus
    /// 2,000,002 ticks and next starts 2,000,002 ticks after 0.600 s, leaving a 4-tick gap.
    /// </summary>
    public static void ResolveOverlaps(List<ArchiveInterval> s )
    {
        for (int i = 0; i < s.Count - 1; i++)
        {
            ArchiveInterval cur = s [i];
            ArchiveInterval next = s [i + 1];
            if (cur.GetExtendedEnd() > next.GetExtendedBeg())
            {
                long ticks = ( cur.GetExtendedEnd() - next.GetExtendedBeg()).Ticks;
                cur.SetTimeSpanEnd(cur.GetExtendedEnd().AddTicks(-1 * (ticks / 2) - 2) );
                next.SetTimeSpanBeg(next.GetExtendedBeg().AddTicks((ticks / 2) + 2) );
            }
        }
    }
    /// <summary>
    /// Mutates s: the first interval of each run takes the end of the run's last interval, and the
    /// rest of the run is left out of the result.
    /// </summary>
    public static List<ArchiveInterval> RemoveDuplicates(List<ArchiveInterval> s )
    {
        List<ArchiveInterval> extendedOptimizedSchedule = new List<ArchiveInterval>();
        int i = 0;
        while (i < s.Count)
        {
            int j = i;

            //search streak
            while (j < s.Count - 1 && ( s [j].GetSourceId().Equals(s [j + 1].GetSourceId())))
            {
                // Extends the run while the following interval starts less than one second after
                // the current end, and overlaps count too.
                if (s [j].GetExtendedEnd() > s [j + 1 ].GetExtendedBeg().Subtract(TimeSpan.FromSeconds(1)) )
                    j ++;
                else
                    break;
            }

            if (j != i)
            {
                s [i].SetTimeSpanEnd(s [j].GetExtendedEnd() );
            }

            // add optimized
            if (IsNotShortSpan(s [i]))
            {
                extendedOptimizedSchedule.Add(s [i] );
            }

            i = j + 1;
        }

        return extendedOptimizedSchedule;
    }

    /// <summary>
    /// The comparison is strict, so a span exactly equal to the minimum is dropped.
    /// </summary>
    public static bool IsNotShortSpan(ArchiveInterval item )
    {
        return item.GetExtendedEnd() - item.GetExtendedBeg() > FrameTimeSettings.MinimumMotionObjectFrameBoundSpanInSeconds;
    }
}
