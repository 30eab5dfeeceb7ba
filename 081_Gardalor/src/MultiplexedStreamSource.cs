using System;
using System.Collections.Generic;
using CommonTools.DataQueue;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The frames of one or more streams of real-time channels in one queue: each attached stream puts its frames in
/// (as the channel hands them to its subscribers), and CreateFramesList takes out all that came since the last
/// call, in their order. The caller disposes the frames it takes. Disposing the source detaches it from its
/// channels and releases the frames still queued.
/// </summary>
public class MultiplexedStreamSource : IQueueWriter<FrameRef>, IDisposable
{
    private readonly Guid _subscriberId = Guid.NewGuid();
    private readonly object _syncRoot = new object();
    private readonly Queue<FrameRef> _frames = new Queue<FrameRef>();
    private readonly List<RealTimeCameraChannel> _channels = new List<RealTimeCameraChannel>();
    private volatile bool _isDisposed;

    public bool IsDisposed
    {
        get { return _isDisposed; }
    }

    public void AttachStream(RealTimeCameraChannel channel, ChannelStreamTypes streamType)
    {
        lock (_syncRoot)
            _channels.Add(channel);
        channel.AttachFrameQueue(streamType, _subscriberId, this);
    }

    public void Enqueue(FrameRef frame)
    {
        lock (_syncRoot)
        {
            if (_isDisposed)
                frame.Dispose();
            else
                _frames.Enqueue(frame);
        }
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

    public void Dispose()
    {
        List<RealTimeCameraChannel> channels;
        lock (_syncRoot)
        {
            _isDisposed = true;
            channels = new List<RealTimeCameraChannel>(_channels);
            _channels.Clear();
            foreach (var frame in _frames)
                frame.Dispose();
            _frames.Clear();
        }
        foreach (var channel in channels)
            channel.FullDetachFrameQueue(_subscriberId);
    }
}
