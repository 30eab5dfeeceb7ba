/*
 * Handles the channel collection and single channels, with the constructor's id selecting the
 * mode. An empty id means the collection: Get lists descriptions of every channel, and Post or Put
 * take a JSON array whose entries carry their own ids. A non-empty id addresses one channel for
 * Get and Delete. Every write goes through ChannelRestMapper.ModifyConfig one entry at a time, so
 * entries before a failing one have already been applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using Newtonsoft.Json;

internal class ChannelsResource : RestResourceBase
{
    private readonly Guid _channelId;
    private readonly ChannelRestMapper _channelRestMapper;

    public ChannelsResource(Guid channelId, ChannelRestMapper channelRestMapper)
    {
        _channelId = channelId;
        _channelRestMapper = channelRestMapper;
    }

    public override object Get(CommonConfig config)
    {
        if (_channelId == Guid.Empty)
        {
            // Listing returns descriptions built by ToRestChannelDescription, while a Get with an
            // id returns the full channel from ToRestChannel.
            return
                config.ChannelsConfig.SecChannels.Select(sc => _channelRestMapper.ToRestChannelDescription(config, sc.Id))
                    .ToList();
        }

        if (config.ChannelsConfig.GetChannel(_channelId) == null)
        {
            throw new RestNotFoundException();
        }

        return _channelRestMapper.ToRestChannel(config, _channelId);
    }

    public override object Post(CommonConfig config, string requestBody)
    {
        // Creation is accepted only on the collection; a Post aimed at a specific channel id is
        // answered as not found.
        if (_channelId != Guid.Empty)
        {
            throw new RestNotFoundException();
        }

        var restChannels = JsonConvert.DeserializeObject<List<RestChannelDescription>>(requestBody);

        if (!restChannels.Any())
        {
            throw new RestParsingException("no channels to add");
        }

        foreach (var channel in restChannels)
        {
            // A missing id is replaced with a generated one on the request object itself, so the
            // ids returned in RestObjectsCreated include the generated values.
            if (channel.Id == Guid.Empty)
            {
                channel.Id = Guid.NewGuid();
            }

            // This check sees the config as ModifyConfig left it for earlier entries in the same
            // array.
            if (config.ChannelsConfig.HasSecChannel(channel.Id))
            {
                throw new RestParsingException(
                    $"value of {nameof(channel.Id)} is incorrect (dublicate in config)");
            }

            if (channel.ServerBindingsSettings == null)
            {
                throw new RestParsingException($"value of {nameof(channel.ServerBindingsSettings)} is empty");
            }

            _channelRestMapper.ModifyConfig(config, channel);
        }

        return new RestObjectsCreated(restChannels.Select(channel => channel.Id).ToList());
    }

    public override object Put(CommonConfig config, string requestBody)
    {
        if (_channelId != Guid.Empty)
        {
            throw new RestNotFoundException();
        }

        var restChannels = JsonConvert.DeserializeObject<List<RestChannelDescription>>(requestBody);

        if (!restChannels.Any())
        {
            throw new RestParsingException("no channels to modify");
        }

        foreach (var channel in restChannels)
        {
            // Put never creates channels: each entry must name a channel already in the config,
            // and the first unknown id stops the request at that entry.
            if (config.ChannelsConfig.GetChannel(channel.Id) == null)
            {
                throw new RestParsingException(
                    $"value of {nameof(channel.Id)} ({channel.Id}) is incorrect, bacause channel is not found in config");
            }

            _channelRestMapper.ModifyConfig(config, channel);
        }

        return string.Empty;
    }

    public override void Delete(CommonConfig config)
    {
        if (config.ChannelsConfig.GetChannel(_channelId) == null)
        {
            throw new RestNotFoundException();
        }

        config.ChannelsConfig.RemoveSecChannel(_channelId);
    }
}
