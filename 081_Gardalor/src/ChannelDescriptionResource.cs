/*
 * REST resource that returns channel descriptions from a config snapshot given at construction. A
 * channel id of Guid.Empty means "all channels" and yields a list of short descriptions. Any other
 * id yields the full description of that one channel.
 */
using System;
using System.Linq;
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Rest;
using Gardalor.Rest.Exceptions;

internal class ChannelDescriptionResource : RestResource
{
	private readonly Guid _channelId;
	private readonly ChannelDescriptionMapper _restChannelDescriptionConverter;
	private readonly CommonConfig _config;

	public ChannelDescriptionResource(Guid channelId,
		ChannelDescriptionMapper restChannelDescriptionConverter,
		CommonConfig config)
	{
		_channelId = channelId;
		_restChannelDescriptionConverter = restChannelDescriptionConverter;
		_config = config;
	}

	/// <summary>
	/// The rights check runs first, so a user without configure rights gets Forbidden even for a
	/// channel that does not exist. An unknown specific id gives NotFound.
	/// </summary>
	public override object Get()
	{
		if (!UserInfo.Rights.CanConfigure)
		{
			throw new RestForbiddenException();
		}

		if (_channelId == Guid.Empty)
		{
			return _config.ChannelsConfig.SecChannels
				.Select(sc => _restChannelDescriptionConverter.ToShortRestChannelDescription(_config, sc.Id))
				.ToList();
		}

		if (_config.ChannelsConfig.GetChannel(_channelId) == null)
		{
			throw new RestNotFoundException();
		}

		var config =_config;
		var restChannelDescription =
			_restChannelDescriptionConverter.ToRestChannelDescription(config, _channelId);

		return restChannelDescription;
	}
}
