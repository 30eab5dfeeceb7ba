namespace Gardalor.Config
{
	/// <summary>
	/// A channel's ONVIF settings, as the client's channel configuration (<c>IChannelConfig.OnvifSettings</c>) holds them;
	/// none of its members is read by any file.
	/// </summary>
	public class OnvifSettings
	{
	}
}
