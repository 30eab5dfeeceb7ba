using System;
using System.Collections.Generic;
using CommonTools.DataQueue;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The frames of one or more streams of real-time channels in one queue: each attached stream puts its frames in
/// (as the channel hands them to its subscribers), and CreateFramesList takes out all that came since the last
/// call, in their order. The caller disposes the frames it takes.
/// </summary>
public class MultiplexedStreamSource : IQueueWriter<FrameRef>
{
    private readonly Guid _subscriberId = Guid.NewGuid();
    private readonly object _syncRoot = new object();
    private readonly Queue<FrameRef> _frames = new Queue<FrameRef>();

    public bool IsDisposed
    {
        get { return false; }
    }

    public void AttachStream(RealTimeCameraChannel channel, ChannelStreamTypes streamType)
    {
        channel.AttachFrameQueue(streamType, _subscriberId, this);
    }

    public void Enqueue(FrameRef frame)
    {
        lock (_syncRoot)
            _frames.Enqueue(frame);
    }

    public List<FrameRef> CreateFramesList()
    {
        lock (_syncRoot)
        {
            var frames = new List<FrameRef>(_frames);
            _frames.Clear();
            return frames;
        }
    }
}
