/*
 * Answers a GET with the current configuration id and server id. It checks configure rights first,
 * then reads both values from the injected reader, and returns them in a RestConfigDescription.
 */
using System;
using Gardalor.ClientServer.Rest.Config.JsonObjects;
using Gardalor.ConfigProviding;
using Gardalor.Rest;
using Gardalor.Rest.Exceptions;

public class ConfigDescriptionRestResource : RestResource
{
	private readonly ISingleServerConfigReader _singleServerConfigReader;

	public ConfigDescriptionRestResource(ISingleServerConfigReader singleServerConfigReader)
	{
		_singleServerConfigReader = singleServerConfigReader;
	}

	public override object Get()
	{
		// Checked before any config read, so a caller without configure rights never reaches the
		// reader.
		if (!UserInfo.Rights.CanConfigure)
		{
			throw new RestForbiddenException();
		}
		var config = _singleServerConfigReader.TryGetSingleServerConfig()?.Config;
		if (config == null)
		{
			throw new RestUnknownException("Failed to get config");
		}

		var serverId = _singleServerConfigReader.TryGetServerId();
		// An empty Guid counts as a failed lookup.
		if (serverId == Guid.Empty)
		{
			throw new RestUnknownException("Failed to get current server ID");
		}

		var returnObject = new RestConfigDescription
		{
			CurrentServerId = serverId,
			ConfigId = config.Id,
		};
		return returnObject;
	}
}
