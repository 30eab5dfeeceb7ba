using System;

namespace Gardalor.IpDevices.Commands
{
	/// <summary>
	/// A command run by the channel's own device (its command processor's device commands service) instead of being
	/// sent to the channel's server.
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public abstract class CameraCommand : ChannelCommand
	{
		protected CameraCommand(Guid channelId)
			: base(channelId)
		{
		}
	}
}
