/*
 * Supplies per-channel frame sources. The finder checks a channel's configuration and server state
 * and returns that channel's real-time camera channel from ServerContext, or null. The proxy wraps
 * any provider, passes source identity and queue subscriptions through to it, and reports its own
 * instance id.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using CommonTools.DataQueue;

public class RawFramesProviderProxy : IRawFramesProvider
{
    private readonly IRawFramesProvider _rawFramesProvider;
    /// <summary>
    /// A new id is made for each proxy, so two proxies over the same provider share SourceId but
    /// differ in InstanceId.
    /// </summary>
    private readonly Guid _uid = Guid.NewGuid();

    public RawFramesProviderProxy(IRawFramesProvider rawFramesProvider)
    { _rawFramesProvider = rawFramesProvider; }

    public Guid InstanceId => _uid;

    public Guid SourceId => _rawFramesProvider.SourceId;

    /// <summary>
    /// Subscriptions go straight to the wrapped provider, and the proxy keeps no record of attached
    /// queues.
    /// </summary>
    public void AttachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId, IQueueWriter<FrameRef> queue)
    { _rawFramesProvider.AttachFrameQueue(channelStreamType, subscrId, queue); }

    public void DetachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId)
    { _rawFramesProvider.DetachFrameQueue(channelStreamType, subscrId); }
}

/// <summary>
/// Ищет точку входа для IRawFramesProvider.
/// </summary>
internal class RawFramesProviderFinder
{
    private readonly IChannelsConfigReader _channelsConfigReader;

    public RawFramesProviderFinder(IChannelsConfigReader channelsConfigReader)
    {
        if (channelsConfigReader == null)
            throw new ArgumentNullException(nameof(channelsConfigReader));

        _channelsConfigReader = channelsConfigReader;
    }

    public IRawFramesProvider FindRawFramesProvider(Guid channelId)
    {
        Gardalor.Config.ChannelFullConfig chFullConfig = _channelsConfigReader.TryGetChannelConfig(channelId);
        var chDef = chFullConfig?.ChDef;

        // Null means unavailable: an unknown channel, no definition, a disabled channel or
        // proxying turned off.
        if (chDef == null || chDef.IsDisabled || !chDef.IsProxyEnabled)
            return null;

        if (!ServerContext.HasServerChannel(channelId) || ServerContext.IsChannelFaulted(channelId))
            return null;

        return ServerContext.GetServerRealTimeCameraChannel(channelId);
    }
}
