/*
 * Turns a configure request URL into the resource object that will handle it. The query string is
 * cut off, and a regex splits the path into resource type, first id, subnode and second id. Both
 * ids must be empty or valid GUIDs. The mappers and converters are created once in the constructor
 * and shared by every resource this instance returns. Any path the rules below do not match ends
 * in RestNotFoundException.
 */
using ConfigStorage.Rest;
using ConfigStorage.Rest.Configure;
using System;
using System.Text.RegularExpressions;
using Gardalor.Rest.Exceptions;
using Gardalor.Scenario;

class ResourceResolver
{
    /// <summary>
    /// Resolve reads the named groups by index 1 to 4 in left-to-right order; for example,
    /// "/configure/groups/{g1}/users/{g2}" yields "groups", g1, "users" and g2.
    /// </summary>
    const string RequestRegex = @"\/configure\/(?<param1Name>[\w-]*)\/?(?<param1value>\S[^\/]*)?\/?(?<param2Name>\w*)?\/?(?<param2Value>\S[^\/]*)?";

    readonly ChannelRestMapper channelMapper;
    readonly DeviceManufacturerFactory deviceManufacturerFactory;
    readonly RestGroupConverter groupConverter;
    readonly PeopleCounterSettingsConverter peopleCounterSettingsConverter;
    readonly ScenarioConfigMapper scenarioConfigMapper;
    readonly SecObjectRestMapper secObjectMapper;
    readonly ServerRestMapper serverMapper;
    readonly UserRestMapper userMapper;
    readonly RestViewProfileConverter viewProfileConverter;
    readonly MonitoringConfigMapper monitoringConfigMapper;

    public ResourceResolver(ArchiveSupportChecker archiveSupportChecker)
    {
        // The channel mapper is built first because the security-object mapper below takes it as a
        // dependency.
        channelMapper = new ChannelRestMapper(archiveSupportChecker);
        secObjectMapper = new SecObjectRestMapper(channelMapper);
        viewProfileConverter = new RestViewProfileConverter();
        userMapper = new UserRestMapper();
        groupConverter = new RestGroupConverter();
        serverMapper = new ServerRestMapper();
        scenarioConfigMapper = new ScenarioConfigMapper(new EnumNameConverter(), new ScenarioConditionComparisonProvider(), new ArchiveValueTypeChecker());
        peopleCounterSettingsConverter = new PeopleCounterSettingsConverter();
        deviceManufacturerFactory = new DeviceManufacturerFactory(archiveSupportChecker);
        monitoringConfigMapper = new MonitoringConfigMapper();
    }

    public RestResourceBase Resolve(string url)
    {
        // If the match fails, every group value is an empty string, so the request falls through
        // to the final not-found throw.
        var match = Regex.Match(CutoutParametrizedPart(url), RequestRegex);

        var resourceType = match.Groups[1].Value;
        var firstId = match.Groups[2].Value;
        // A non-GUID id is rejected before the resource type is examined.
        if (!TryGetGuidParameter(firstId, out Guid firstIdGuid))
            throw new RestNotFoundException();

        string firstSubnode = match.Groups[3].Value;
        string secondId = match.Groups[4].Value;

        if (!TryGetGuidParameter(secondId, out Guid secondIdGuid))
            throw new RestNotFoundException();

        // An unknown channel subnode falls out of this block; no later check matches "channels",
        // so the request ends in not found.
        if (resourceType == "channels")
        {
            if (string.IsNullOrEmpty(firstSubnode))
                return new ChannelsResource(firstIdGuid, channelMapper);
            if (firstSubnode == "scenarios")
                return new ChannelScenariosResource(firstIdGuid, scenarioConfigMapper);
            if (firstSubnode == "peoplecounter")
                return new ChannelPeopleCounterResource(firstIdGuid, peopleCounterSettingsConverter);
            if (firstSubnode == "facescomplete")
                return new ChannelAnalystResourceOne(firstIdGuid);
            if (firstSubnode == "platescomplete")
                return new ChannelAnalystResourceThree(firstIdGuid);
            if (firstSubnode == "queuecounter")
                return new ChannelAnalystResourceTwo(firstIdGuid);
            if (firstSubnode == "visitors")
                return new DualAnalystChannelResource(firstIdGuid);
        }

        if (resourceType == "remove-cameras-and-their-users")
        {
            // For any other product, this path falls through to not found.
            if (ArchiveAccessControl.IsProductIWA())
                return new RemoveCamerasAndUsersResource();
        }
        if (resourceType == "groups")
        {
            if (string.IsNullOrEmpty(firstSubnode))
                return new GroupsResource(firstIdGuid, groupConverter);
            // secondIdGuid is Guid.Empty when the path has no user id after "users".
            if (firstSubnode == "users")
                return new GroupUsersResource(firstIdGuid, secondIdGuid, userMapper);
        }
        if (resourceType == "users")
            return new UsersResource(firstIdGuid, userMapper);

        if (resourceType == "secobjects")
            return new SecObjectResource(firstIdGuid, secObjectMapper);

        if (resourceType == "servers")
        {
            if (string.IsNullOrEmpty(firstSubnode))
                return new ServersResource(firstIdGuid, serverMapper);
            if (firstSubnode == "channels")
                return new ServerChannelsResource(firstIdGuid, secondIdGuid, channelMapper);
        }

        if (resourceType == "viewprofiles")
            return new ViewProfileResource(firstIdGuid, viewProfileConverter);

        if (resourceType == "devicemanufacturers")
            return new SystemInfoResource(firstIdGuid, deviceManufacturerFactory);
        
        if (resourceType == "monitoring")
        {
            // Monitoring takes no id, so a non-empty GUID is rejected.
            if (firstIdGuid != Guid.Empty)
                throw new RestNotFoundException();

            return new MonitoringResource(monitoringConfigMapper);
        }

        throw new RestNotFoundException();
    }

    static string CutoutParametrizedPart(string url)
    {
        // For example, "/configure/users?x=1" becomes "/configure/users"; a URL without '?' is
        // returned unchanged.
        int p = url.IndexOf('?');
        if (p < 0)
            return url;

        return url.Substring(0, p);
    }

    /// <summary>
    /// A null or empty id counts as success and yields Guid.Empty, meaning that no id was given;
    /// otherwise the text must parse as a GUID.
    /// </summary>
    bool TryGetGuidParameter(string param, out Guid result)
    {
        result = Guid.Empty;
        if (string.IsNullOrEmpty(param))
            return true;
        return Guid.TryParse(param, out result);
    }
}
