using System;
using System.Collections.Generic;

/// <summary>A request for a channel's counter settings sent from a worker thread: the channels asked, the command, the channel it is for.</summary>
class ChannelSettingsQuery
{
    public ChannelSettingsQuery(List<Guid> channels, Tracking.Common.Command command, Guid channelId)
    {
        Channels = channels;
        Command = command;
        ChannelId = channelId;
    }

    public List<Guid> Channels { get; }

    public Tracking.Common.Command Command { get; }

    public Guid ChannelId { get; }
}
