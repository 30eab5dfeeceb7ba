/*
 * Exposes the people-counting settings of one channel as a REST resource. Get converts the
 * channel's settings to their REST form through the converter. Put parses the JSON body and hands
 * it to the converter to write into the channel. Both methods first resolve the channel from the
 * constructor's id, and answer not-found for an empty id or for an id absent from ChannelsConfig.
 */
using System;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using ConfigStorage.Rest.Configure.Objects.Channels.PeopleCounting;
using Newtonsoft.Json;

internal class ChannelPeopleCounterResource : RestResourceBase
{
    private readonly Guid _channelId;
    private readonly PeopleCounterSettingsConverter _peopleCounterSettingsConverter;

    public ChannelPeopleCounterResource(Guid channelId, PeopleCounterSettingsConverter peopleCounterSettingsConverter)
    {
        _channelId = channelId;
        _peopleCounterSettingsConverter = peopleCounterSettingsConverter;
    }

    public override object Get(CommonConfig config)
    {
        // An empty id gets the same not-found answer as an unknown channel, so a caller cannot
        // tell the two cases apart.
        if (_channelId == Guid.Empty)
        {
            throw new RestNotFoundException();
        }

        var channel = config.ChannelsConfig.GetChannel(_channelId);

        if (channel == null)
        {
            throw new RestNotFoundException();
        }

        return _peopleCounterSettingsConverter.ToRestPeopleCounterSettings(channel);
    }

    public override object Put(CommonConfig config, string requestBody)
    {
        if (_channelId == Guid.Empty)
        {
            throw new RestNotFoundException();
        }

        var channel = config.ChannelsConfig.GetChannel(_channelId);

        if (channel == null)
        {
            throw new RestNotFoundException();
        }

        // The whole body is one settings object, and it is applied to the resolved channel in a
        // single ModifySecChannel call.
        var restPeopleCounter = JsonConvert.DeserializeObject<RestPeopleCounterSettings>(requestBody);

        _peopleCounterSettingsConverter.ModifySecChannel(channel, restPeopleCounter);

        return string.Empty;
    }
}
