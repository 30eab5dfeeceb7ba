/*
 * Resolves a REST path such as /api/cameras or /api/cameras/{guid} into a camera REST resource
 * built over the shared config reader. The regex pulls out the first-level entity name and an
 * optional id, the id must be empty or a valid Guid, and only the entity name "cameras" is
 * accepted; every other path leaves the resource null and returns false.
 */
using System;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.Config;
using Gardalor.Rest;

internal class CameraResourceResolver : IService, IRestResourcesResolver
{
    private const string RestResourceOfConfigPathPattern = @"\/api\/(?<entityNameFirstLevel>[\w_-]+)(\/(?<specificEntityIdFirstLevel>[\w_-]+)(\/(?<entityNameSecondLevel>[\w_-]+))?)?";
    private readonly ICommonConfigReader _configService;

    public CameraResourceResolver(ICommonConfigReader configService)
    {
        _configService = configService;
    }

    public bool TryResolveResourceByResourcePath(string restResourcePath, out RestResource restResource)
    {
        restResource = null;
        // The pattern is not anchored, so it can match anywhere in the path; when nothing matches,
        // every group value is an empty string and the "cameras" check below fails.
        var pathMatch = Regex.Match(restResourcePath, RestResourceOfConfigPathPattern);
        var entityNameFirstLevel = pathMatch.Groups["entityNameFirstLevel"].Value;
        var specificEntityIdFirstLevelStr = pathMatch.Groups["specificEntityIdFirstLevel"].Value;
        // An id that is present but not a Guid rejects the path before the entity name is checked;
        // with no id, as in "/api/cameras", Guid.Empty is passed on.
        if (!TryParseOptionalGuid(specificEntityIdFirstLevelStr, out var specificEntityIdFirstLevel))
            return false;

        if (entityNameFirstLevel != "cameras")
            return false;

        restResource = new ClientCameraRestResource(specificEntityIdFirstLevel, _configService);
        return true;
    }

    private bool TryParseOptionalGuid(string guidStr, out Guid guid)
    {
        guid = Guid.Empty;
        // A missing id counts as success, leaving guid as Guid.Empty.
        if (string.IsNullOrEmpty(guidStr))
            return true;
        return Guid.TryParse(guidStr, out guid);
    }
}
