/*
 * Lists the channels of one server. Only GET is served, and only for a known server ID with an
 * empty channel ID, so every other combination answers not-found. Each channel is turned into a
 * description by ChannelRestMapper, using the channel's ID.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;

internal class ServerChannelsResource : RestResourceBase
{
    private readonly Guid _serverId;
    private readonly Guid _channelId;
    private readonly ChannelRestMapper _channelMapper;

    public ServerChannelsResource(Guid serverId, Guid channelId, ChannelRestMapper channelMapper)
    {
        _serverId = serverId;
        _channelId = channelId;
        _channelMapper = channelMapper;
    }

    public override object Get(CommonConfig config)
    {
        if (_serverId == Guid.Empty)
            throw new RestNotFoundException();

        if (!config.HasServer(_serverId))
            throw new RestNotFoundException();

        if (_channelId != Guid.Empty)
            throw new RestNotFoundException();

        return config.GetServerChannels(_serverId)
            .Select(secChannel => _channelMapper.ToRestChannelDescription(config, secChannel.Id))
            .ToList();
    }
}
