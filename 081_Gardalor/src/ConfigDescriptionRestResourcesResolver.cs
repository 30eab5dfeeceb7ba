/*
 * Maps /api/config/description paths to a new ConfigDescriptionRestResource that shares the
 * resolver's config reader, and declines every other path with false and a null resource.
 */
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.ConfigProviding;
using Gardalor.Rest;

public class ConfigDescriptionRestResourcesResolver : IService, IRestResourcesResolver
{
	private readonly ISingleServerConfigReader _singleServerConfigReader;

	public ConfigDescriptionRestResourcesResolver(ISingleServerConfigReader singleServerConfigReader)
	{
		_singleServerConfigReader = singleServerConfigReader;
	}

	public bool TryResolveResourceByResourcePath(string restResourcePath, out RestResource restResource)
	{
		restResource = null;
		// The pattern is not anchored, so it matches at the first /api/ anywhere in the path:
		// "/api/config/description" yields "config" and "description", while "/api/config"
		// captures no second level and is declined.
		const string regexValue = @"\/api\/(?<entityNameFirstLevel>[\w_-]+)(\/(?<entityNameSecondLevel>[\w_-]+)?)?";
		var matches = Regex.Match(restResourcePath, regexValue);

		var firstLevelEntity = matches.Groups["entityNameFirstLevel"].Value;
		var secondLevelEntity = matches.Groups["entityNameSecondLevel"].Value;

		// string.Equals compares ordinally and is case-sensitive, so "/api/Config/description" is
		// declined.
		if (!firstLevelEntity.Equals("config"))
		{
			return false;
		}
		if (!secondLevelEntity.Equals("description"))
		{
			return false;
		}

		restResource = new ConfigDescriptionRestResource(_singleServerConfigReader);
		return true;
	}
}
