using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// This server's real-time channels as a user's command reaches them (AuthorizedCommandProcessorBase).
/// </summary>
public interface IVideoServerBehaviour
{
	/// <summary>The channel of this server; null when there is none or the user may not reach it.</summary>
	RealTimeCameraChannel GetRtChannel(Guid channelId, AuthInfo authInfo);
}

/// <summary>
/// A channel is given to a user whom the request access validator lets reach it (RequestAccessValidator, by the
/// group's rights and the channel's forbidden groups).
/// </summary>
internal class VideoserverBehaviour : IVideoServerBehaviour
{
	private readonly RequestAccessValidator _accessValidator;

	public VideoserverBehaviour(RequestAccessValidator accessValidator)
	{
		_accessValidator = accessValidator;
	}

	public RealTimeCameraChannel GetRtChannel(Guid channelId, AuthInfo authInfo)
	{
		if (_accessValidator.ValidateChannelAccess(authInfo, channelId, null) != null)
			return null;
		return ServerContext.GetServerRealTimeCameraChannel(channelId);
	}
}
