/*
 * Processors derived from this base get live channels through the command context using the User's
 * auth info, not through the registry.
 */
using System;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

public abstract class RealTimeChannelProcessorBase : ServerCommandProcessorBase
{
	private readonly CommandContext _commandContext;
	public User User;

	protected RealTimeChannelProcessorBase(CommandContext commandContext)
	{
		_commandContext = commandContext;
	}

	protected override RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId)
	{
		// User must be assigned before any channel lookup because it is a public field with no
		// default.
		var authInfo = User.GetAuthInfo();
		return _commandContext.GetRtChannel(channelId, authInfo);
	}
}
