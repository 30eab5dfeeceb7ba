using System.Collections.Generic;
using CommonTools.DataQueue;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// One queue for a stream's video frames and its sound frames (the RTSP source, FLV and site video requests, the
/// proxy): each kind has its own limit, maxItemsSize for video and maxSoundItemsSize for sound; past it the oldest
/// frames of that kind are dropped (their references released), so a burst of one kind does not push out the other.
/// Frames come out in the order they went in.
/// </summary>
public class DependentAndSoundFrameQueue : DataQueue<FrameRef>
{
    readonly int _maxSoundItemsSize;

    public DependentAndSoundFrameQueue(int maxItemsSize, int maxSoundItemsSize)
        : base(maxItemsSize)
    {
        _maxSoundItemsSize = maxSoundItemsSize;
    }

    /// <summary>The video frames the queue holds at most.</summary>
    public int MaxVideoSize
    {
        get { return MaxSize; }
        set { MaxSize = value; }
    }

    protected override bool _Shrink()
    {
        int video = 0, sound = 0;
        foreach (var frame in Items)
        {
            if (frame.FrameWrapper.IsSoundFrame) sound++;
            else video++;
        }
        int dropVideo = video - MaxItemsSize, dropSound = sound - _maxSoundItemsSize;
        if (dropVideo <= 0 && dropSound <= 0)
            return false;

        var kept = new Queue<FrameRef>(Items.Count);
        foreach (var frame in Items)
        {
            if (frame.FrameWrapper.IsSoundFrame ? dropSound-- > 0 : dropVideo-- > 0)
                frame.Dispose();
            else
                kept.Enqueue(frame);
        }
        Items = kept;
        return true;
    }
}
