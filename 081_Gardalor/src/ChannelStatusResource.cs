/*
 * REST resource that returns the status of one channel from the config snapshot given at
 * construction. It checks configure rights first, then looks up the channel, throwing NotFound if
 * it is absent. If both pass, it returns the converter's status for that channel. Unlike the
 * description resource, Guid.Empty is not treated as "all channels", so it is looked up like any
 * other id.
 */
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.Rest;
using Gardalor.RealTimeFrameProviding;
using System;
using Gardalor.Rest.Exceptions;

internal class ChannelStatusResource : RestResource
{
	private readonly Guid _channelId;
	private readonly RestChannelStatusConverter _restChannelStatusConverter;
	private readonly CommonConfig _config;

	public ChannelStatusResource(Guid channelId,
		RestChannelStatusConverter restChannelStatusConverter,
		CommonConfig config)
	{
		_channelId = channelId;
		_restChannelStatusConverter = restChannelStatusConverter;
		_config = config;
	}

	public override object Get()
	{
		if (!UserInfo.Rights.CanConfigure)
		{
			throw new RestForbiddenException();
		}

		var secChannel = _config.ChannelsConfig.GetChannel(_channelId);

		if (secChannel == null)
		{
			throw new RestNotFoundException();
		}

		var restChannelStatus = _restChannelStatusConverter.ToRestChannelsStatus(secChannel);

		return restChannelStatus;
	}
}
