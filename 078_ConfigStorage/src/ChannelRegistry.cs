using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The channels open between this server and its clients, by id (the connected clients' report and the commands
/// sent to clients read it): each open channel is registered while it lasts.
/// </summary>
internal static class ChannelRegistry
{
    private static readonly ConcurrentDictionary<Guid, ChannelHolder> Channels = new ConcurrentDictionary<Guid, ChannelHolder>();

    public static void Register(Guid channelId, ChannelHolder holder)
    {
        Channels[channelId] = holder;
    }

    public static void Unregister(Guid channelId)
    {
        ChannelHolder holder;
        Channels.TryRemove(channelId, out holder);
    }

    public static IEnumerable<KeyValuePair<Guid, ChannelHolder>> GetChannels()
    {
        return Channels.ToArray();
    }
}

/// <summary>
/// One registered channel (a client's info channel is a ClientChannel; other kinds are held too).
/// </summary>
internal sealed class ChannelHolder
{
    private readonly object _channel;

    public ChannelHolder(object channel)
    {
        _channel = channel;
    }

    public object GetChannel()
    {
        return _channel;
    }
}

/// <summary>
/// What a client said of itself when it opened its info channel: the monitor it runs, its address and its
/// computer's name.
/// </summary>
internal class ClientData
{
    public Guid MonitorId { get; set; }

    public string IpAddress { get; set; }

    public string ComputerName { get; set; }
}

/// <summary>
/// A client's info channel on this server: who the client is (ClientData), the user it is open for and the
/// channel's id; the server sends the client its events through it.
/// </summary>
internal abstract class ClientChannel
{
    public abstract ClientData ClientData { get; }

    public abstract string UserName { get; }

    public abstract AuthInfo AuthInfo { get; }

    public abstract Guid ProcssorId { get; }

    public abstract void SendEvent(CoreEvent coreEvent);
}
