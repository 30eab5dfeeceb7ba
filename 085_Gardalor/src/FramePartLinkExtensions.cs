/*
 * Orders frame part links by ascending timestamp and breaks ties by id, so links with equal times
 * still get a defined order.
 */
using System;
using Gardalor.Archiving;

internal static partial class FramePartLinkExtensions
{
    public static int CompareByTime(this FramePartLink a, FramePartLink b)
    {
        if (a.timestmp < b.timestmp)
        {
            return -1;
        }
        else if (a.timestmp == b.timestmp)
        {
            return a.id.CompareTo(b.id);
        }
        else
        {
            return 1;
        }
    }
}
