/*
 * Wraps another raw frames provider and forwards every attach and detach of a frame queue to it
 * unchanged, while each wrapper carries its own session id. The id is generated once per instance
 * at creation, so two proxies over the same provider still report different sessions. The
 * forwarding goes through internal static helpers that take the target provider explicitly.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using CommonTools.DataQueue;

public class RawFramesProviderProxy : IRawFramesProvider
{
    private readonly IRawFramesProvider _rawFramesProvider;

    readonly Guid _sessionId = Guid.NewGuid();

    public RawFramesProviderProxy(IRawFramesProvider rawFramesProvider)
    {
        _rawFramesProvider = rawFramesProvider;
    }

    public Guid SessionId
    {
        get { return _sessionId; }
    }

    public void AttachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId, IQueueWriter<FrameRef> queue)
    {
        ForwardAttachFrameQueue(_rawFramesProvider, channelStreamType, subscrId, queue);
    }

    public void DetachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId)
    {
        ForwardDetachFrameQueue(_rawFramesProvider, channelStreamType, subscrId);
    }

    internal static void ForwardAttachFrameQueue(IRawFramesProvider provider, ChannelStreamTypes channelStreamType, Guid subscrId, IQueueWriter<FrameRef> queue)
    {
        provider.AttachFrameQueue(channelStreamType, subscrId, queue);
    }

    internal static void ForwardDetachFrameQueue(IRawFramesProvider provider, ChannelStreamTypes channelStreamType, Guid subscrId)
    {
        provider.DetachFrameQueue(channelStreamType, subscrId);
    }
}
