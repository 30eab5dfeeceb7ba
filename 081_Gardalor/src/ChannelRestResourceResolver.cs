/*
 * Routes REST paths under /api/channels to channel resources. It builds the converter chain once
 * in the constructor and shares it with every resource it creates. For each path it loads the
 * current config, matches the path with a regex, and returns a ChannelDescriptionResource or a
 * ChannelStatusResource that holds that config. A path it does not handle returns false.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Rest.Exceptions;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Rest;

internal class ChannelRestResourceResolver : IService, IRestResourcesResolver
{
	/// <summary>
	/// Example matches: "/api/channels" captures only "channels"; "/api/channels/{id}/status" also
	/// captures the id and "status". The pattern is not anchored, so Regex.Match uses the first
	/// such part of the path.
	/// </summary>
	private const string RegexString =
		@"\/api\/(?<entityNameFirstLevel>[\w_-]+)(\/(?<specificEntityIdFirstLevel>[\w_-]+)(\/(?<entityNameSecondLevel>[\w_-]+))?)?";

	private readonly ChannelDescriptionMapper _restChannelDescriptionConverter;
	private readonly RestChannelStatusConverter _restChannelStatusConverter;
	private readonly ISingleServerConfigReader _singleServerConfigReader;

	public ChannelRestResourceResolver(IVideoServerProvider videoServerProvider,
		IRtChannelsProvider rtChannelsProvider,
		ISingleServerConfigReader singleServerConfigReader)
	{
		_singleServerConfigReader = singleServerConfigReader;

		var restAnalyzeSettingsConverter = new AnalyzeSettingsConverter(new MotionDetectorSettingsMapper());
		var restStreamSettings = new ChannelSettingsMapper();
		var restArchiveSettingsConverter = new ArchiveSettingsConverter();

		_restChannelDescriptionConverter = new ChannelDescriptionMapper(restStreamSettings,
			restArchiveSettingsConverter,
			restAnalyzeSettingsConverter);
		_restChannelStatusConverter = new RestChannelStatusConverter(videoServerProvider, rtChannelsProvider);
	}

	public bool TryResolveResourceByResourcePath(string restResourcePath, out RestResource restResource)
	{
		restResource = null;

		// The config is required before the path is inspected, so a missing config throws even for
		// paths this resolver would not handle.
		var currentSingleServerConfig = _singleServerConfigReader.TryGetSingleServerConfig();
		var config = currentSingleServerConfig?.Config;
		if (config == null)
		{
			throw new RestUnknownException("Can't get config");
		}

		var match = Regex.Match(restResourcePath, RegexString);
		var entityNameFirstLevel = match.Groups["entityNameFirstLevel"].Value;
		var specificEntityIdFirstLevelString = match.Groups["specificEntityIdFirstLevel"].Value;

		// An absent id parses as Guid.Empty and means "all channels". A present id that is not a
		// Guid rejects the path, so "/api/channels/status" returns false.
		var isSpecificEntityIdFirstLevelDefined =
			TryParseOptionalGuid(specificEntityIdFirstLevelString, out var specificEntityIdFirstLevel);

		if (!isSpecificEntityIdFirstLevelDefined)
		{
			return false;
		}

		var entityNameSecondLevel = match.Groups["entityNameSecondLevel"].Value;

		var isResourceRequest = entityNameFirstLevel == "channels";

		if (!isResourceRequest)
		{
			return false;
		}

		var isChannelDescriptionRequest = string.IsNullOrEmpty(entityNameSecondLevel);

		if (isChannelDescriptionRequest)
		{
			restResource = new ChannelDescriptionResource(specificEntityIdFirstLevel, _restChannelDescriptionConverter, config);
			return true;
		}

		// Only "status" is a known second level; any other name returns false.
		var isChannelStatusRequest = entityNameSecondLevel == "status";

		if (!isChannelStatusRequest)
		{
			return false;
		}

		restResource = new ChannelStatusResource(specificEntityIdFirstLevel, _restChannelStatusConverter, config);
		return true;
	}

	/// <summary>
	/// Returns true with Guid.Empty for a null or empty string; otherwise returns the result of
	/// Guid.TryParse.
	/// </summary>
	private static bool TryParseOptionalGuid(string guidString, out Guid parsedGuid)
	{
		parsedGuid = Guid.Empty;

		return string.IsNullOrEmpty(guidString) || Guid.TryParse(guidString, out parsedGuid);
	}
}
