/*
 * Lets a channel component enable or mute channels by id and expose its configuration.
 */
using System;
using Gardalor.Config;

internal interface IChannelControl : IChannelComponent
{
    void SetChannelEnabled(Guid channelId, bool enabled);

    void SetChannelMuted(Guid channelId, bool muted);

    Guid ChannelId { get; }

    CommonConfig Config { get; }
}
