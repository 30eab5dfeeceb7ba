/*
 * Serves the scenario list of a single channel. Get maps the channel to a list of REST scenarios
 * through the mapper. Put deserializes a JSON array of scenarios and passes the whole list to the
 * mapper to apply to that channel.
 */
using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using ConfigStorage.Rest.Configure.Objects.Channels.Scenarios;
using Newtonsoft.Json;

internal class ChannelScenariosResource : RestResourceBase
{
    private readonly Guid _channelId;
    private readonly ScenarioConfigMapper _scenarioConfigMapper;

    public ChannelScenariosResource(Guid channelId, ScenarioConfigMapper scenarioConfigMapper)
    {
        _channelId = channelId;
        _scenarioConfigMapper = scenarioConfigMapper;
    }

    public override object Get(CommonConfig config)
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

        return _scenarioConfigMapper.ToRestScenarios(channel);
    }

    public override object Put(CommonConfig config, string requestBody)
    {
        // The guard order matches Get: the empty-id check comes first, then the lookup, and both
        // give not-found.
        if (_channelId == Guid.Empty)
        {
            throw new RestNotFoundException();
        }

        SecChannel channel = config.ChannelsConfig.GetChannel(_channelId);

        if (channel == null)
        {
            throw new RestNotFoundException();
        }

        // The body must be a JSON array, and the list is applied in one ModifySecChannel call
        // rather than item by item.
        var restScenarios = JsonConvert.DeserializeObject<List<RestScenario>>(requestBody);

        _scenarioConfigMapper.ModifySecChannel(channel, restScenarios);

        return string.Empty;
    }
}
