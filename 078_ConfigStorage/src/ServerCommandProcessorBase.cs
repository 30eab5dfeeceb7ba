/*
 * Common base for server commands. Subclasses implement Execute, and CanExecute allows everything
 * unless overridden. ExecuteInternal sends a channel command to the live channel from the
 * overridable lookup, which by default uses the server registry. It throws ExecuteException when
 * no channel is found.
 */
using System;
using Gardalor.ClientServer.RemoteClientControl.Processors;
using Gardalor.RealTimeFrameProviding;
using ConfigStorage.RequestProcessors;

public abstract class ServerCommandProcessorBase : CommandProcessorBase
{
	public Gardalor.Config.CommonConfig CommonConfig;

	public abstract object Execute();

	protected void ExecuteInternal(ChannelCommand channelCommand)
	{
		Guid channelId = channelCommand.ChannelId;
		var channel = GetRealTimeCameraChannel(channelId);
		if (channel == null)
		{
			throw new ExecuteException(string.Format("Не найден канал с идентификатором: {0}", channelId));
		}

		channel.ExecCommand(channelCommand, false);
	}

	protected virtual RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId)
	{
		return ChannelRegistry.GetServerRealTimeCameraChannel(channelId);
	}

	public override bool CanExecute()
	{
		return true;
	}
}
