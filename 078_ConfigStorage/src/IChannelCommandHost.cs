using System;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The channels a server command acts on (ChannelCommandService, or AuthorizedCommandProcessorBase for its user):
/// a channel command is run on its channel, which is looked up by id.
/// </summary>
public interface IChannelCommandHost
{
	void ExecuteChannelCommand(Gardalor.IpDevices.Commands.ChannelCommand channelCommand);

	RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId);
}
