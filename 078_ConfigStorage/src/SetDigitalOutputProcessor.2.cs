/*
 * Sets a digital output on a channel's device. CanExecute needs a non-empty channel id and a
 * channel that exists, is enabled and is accessible. Execute finds the live channel with the
 * user's credentials, throws ExecuteException if it is absent, and sends a
 * SetDigitalOutputCommand. OutputIndex and OutputValue are passed on exactly as given, with no
 * range check here.
 */
using System;
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;
using Gardalor;
using ConfigStorage.RequestProcessors;

public class SetDigitalOutputProcessor : RealTimeChannelProcessorBase
{
	public Guid ChannelId = Guid.Empty;

	// ReSharper disable once InconsistentNaming
	public int OutputIndex;

	// ReSharper disable once InconsistentNaming
	public int OutputValue;

	public SetDigitalOutputProcessor(CommandContext commandContext)
		: base(commandContext)
	{
	}

	public override bool CanExecute()
	{
		if (ChannelId == Guid.Empty)
		{
			return false;
		}

		var channel = CommonConfig.ChannelsConfig.GetChannel(ChannelId);
		if (channel == null || channel.IsDisabled || !ChannelRegistry.IsHaveAccess(ChannelId))
		{
			return false;
		}

		return true;
	}

	public override object Execute()
	{
		var channel = GetRealTimeCameraChannel(ChannelId);
		if (channel == null)
			throw new ExecuteException(string.Format("Не найден канал с идентификатором: {0}", ChannelId));
		
		var command = new SetDigitalOutputCommand(OutputIndex, OutputValue);
		
		channel.ExecCommand(command, true);
		return null;
	}
}
