/*
 * Holds the frames of one channel and derives a time span from them. StartTime and EndTime read
 * the first and last entries of Frames, so they give the span only while the list is kept in time
 * order.
 */
using System;
using System.Collections.Generic;

internal class ChannelTrack
{
    private Guid channelId;
    private List<ExcludedObject> frames;

    internal ChannelTrack(Guid channelId)
    {
        this.channelId = channelId;
    }

    internal Guid ChannelId
    {
        get
        {
            return channelId;
        }
    }
    internal List<ExcludedObject> Frames
    {
        get
        {
            if (frames == null)
            {
                frames = new List<ExcludedObject>();
            }
            return frames;
        }
    }
    internal DateTime StartTime
    {
        get
        {
            if (Frames.Count > 0)
            {
                return Frames[0].GetTime();
            }
            // An empty track reports MaxValue as start and MinValue as end, so Duration comes out
            // negative.
            return DateTime.MaxValue;
        }
    }
    internal DateTime EndTime
    {
        get
        {
            if (Frames.Count > 0)
            {
                return Frames[Frames.Count - 1].GetTime();
            }
            return DateTime.MinValue;
        }
    }
    internal TimeSpan Duration
    {
        get
        {
            return EndTime - StartTime;
        }
    }

    internal DateTime MiddleTime
    {
        get
        {
            // Adds half the span to the start; for example, frames at 10:00:00 and 10:00:06 give
            // 10:00:03.
            return StartTime + TimeSpan.FromMilliseconds(Duration.TotalMilliseconds / (double)2);
        }
    }
}
