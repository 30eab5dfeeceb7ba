/*
 * Manages user groups over REST. An empty group id selects the collection: Get lists group
 * descriptions, and Post or Put read a JSON array of RestGroup entries. A non-empty id addresses
 * one group for Get and Delete. Each entry is validated and then written through
 * RestGroupConverter.ModifyConfig before the next entry is checked, so later checks see the config
 * as earlier entries left it. Only listing groups bypasses the product feature check.
 */
using ConfigStorage.Rest;
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Action_;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;
using ConfigStorage.Rest.Configure.Objects.System;
using Newtonsoft.Json;

internal class GroupsResource : RestResourceBase
{
    private readonly Guid _groupId;
    private readonly RestGroupConverter _restGroupConverter;

    public GroupsResource(Guid groupId, RestGroupConverter restGroupConverter)
    {
        _groupId = groupId;
        _restGroupConverter = restGroupConverter;
    }

    public override void CheckAccessForProductType(DisabledFeaturesInfoProvider multiServerDisabledFeaturesInfoProvider, HttpRequestMethod httpMethod)
    {
        // For example, Get without an id returns early, while Get with an id, Post, Put and Delete
        // all go through CheckProductFeatureAvailable.
        if ((httpMethod == HttpRequestMethod.Get && _groupId == Guid.Empty))
        {
            return;
        }

        CheckProductFeatureAvailable(multiServerDisabledFeaturesInfoProvider);
    }

    public override object Get(CommonConfig config)
    {
        if (_groupId == Guid.Empty)
        {
            // Listing returns descriptions only; ToRestGroup, used for a single group, also
            // receives the whole config.
            return
                config.UserGroups.Select(group => _restGroupConverter.ToRestGroupDescription(group))
                    .ToList();
        }

        var group = config.GetGroupById(_groupId);

        if (group == null)
        {
            throw new RestNotFoundException();
        }

        return _restGroupConverter.ToRestGroup(group, config);
    }

    public override object Post(CommonConfig config, string requestBody)
    {
        if (_groupId != Guid.Empty)
        {
            throw new RestNotFoundException();
        }

        var restGroups = JsonConvert.DeserializeObject<List<RestGroup>>(requestBody);

        if (!restGroups.Any())
        {
            throw new RestParsingException("no groups to add");
        }

        foreach (RestGroup group in restGroups)
        {
            // A missing id is generated and stored on the request object, which is how it appears
            // in the RestObjectsCreated result.
            if (group.Id == Guid.Empty)
            {
                group.Id = Guid.NewGuid();
            }

            if (config.GetGroupById(group.Id) != null)
            {
                throw new RestParsingException($"group with id={group.Id} is dublicated in config");
            }

            // Uniqueness is enforced on the name as well as on the id.
            if (config.GetGroupByName(group.Name) != null)
            {
                throw new RestParsingException($"group with name={group.Name} is dublicated in config");
            }

            // ConfiguringType must be given on creation. SeniorAdmin is then refused, because no
            // new group of that type may be created here.
            if (group.ConfiguringType == null)
            {
                throw new RestParsingException($"value of {nameof(group.ConfiguringType)} is empty");
            }

            if (group.ConfiguringType == ConfiguringType.SeniorAdmin)
            {
                throw new RestParsingException(
                    $"value of {nameof(group.ConfiguringType)} ({group.ConfiguringType}) is incorrect, because it is impossible to create second group of type {group.ConfiguringType}");
            }

            _restGroupConverter.ModifyConfig(config, group);
        }

        return new RestObjectsCreated(restGroups.Select(group => group.Id).ToList());
    }

    public override object Put(CommonConfig config, string requestBody)
    {
        if (_groupId != Guid.Empty)
        {
            throw new RestNotFoundException();
        }

        var restGroups = JsonConvert.DeserializeObject<List<RestGroup>>(requestBody);

        if (!restGroups.Any())
        {
            throw new RestParsingException("no groups to modify");
        }

        foreach (var group in restGroups)
        {
            // Put only modifies existing groups, found by the id carried in each entry.
            if (config.GetGroupById(group.Id) == null)
            {
                throw new RestParsingException($"value of {nameof(group.Id)} is not found in config");
            }

            // SeniorAdmin may be requested only for a group whose stored form already has that
            // type, read by converting the current group with ToRestGroup. An existing SeniorAdmin
            // group can therefore be resubmitted, but another group cannot be promoted to that
            // type.
            if (group.ConfiguringType == ConfiguringType.SeniorAdmin
                && _restGroupConverter.ToRestGroup(config.GetGroupById(group.Id), config).ConfiguringType != ConfiguringType.SeniorAdmin)
            {
                throw new RestParsingException(
                    $"value of {nameof(group.ConfiguringType)} ({group.ConfiguringType}) is incorrect, because it is impossible to create second group of type {group.ConfiguringType}");
            }

            _restGroupConverter.ModifyConfig(config, group);
        }

        return string.Empty;
    }

    public override void Delete(CommonConfig config)
    {
        var group = config.GetGroupById(_groupId);

        if (group == null)
        {
            throw new RestNotFoundException();
        }

        config.RemoveUserGroup(@group);
    }
}
