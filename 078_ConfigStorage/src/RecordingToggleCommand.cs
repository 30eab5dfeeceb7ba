/*
 * Starts or stops recording on a channel at a user's request. CanExecute applies the same channel
 * and permission checks as the mode command, then reads Mode. "stop" clears _enable, "start" needs
 * a non-negative Interval and sets _enable, and any other value fails. ExecuteCommand then sends a
 * DisableRecordingCommand or an EnableRecordingCommand.
 */
using ConfigStorage.RequestProcessors;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;

public class RecordingToggleCommand : RealTimeChannelProcessorBase
{
	public System.Guid ChannelId = System.Guid.Empty;
	public int Interval = -1;
	public string Mode;//обычно: start или stop

	/// <summary>
	/// Set only by CanExecute, which ExecuteCommand relies on to choose enable or disable.
	/// </summary>
	private bool _enable;

	public RecordingToggleCommand(CommandContext context) : base(context)
	{
	}


	public override bool CanExecute()
	{
		if (ChannelId == System.Guid.Empty)
			return false;

		Gardalor.Config.SecChannel channel = ClientConfigProvider.CommonConfig.GetChannel(ChannelId);
		if (channel == null || channel.IsDisabled)
			return false;

		if (!User.Group.CanManageRec)
			return false; 
		

		// Mode is compared case-sensitively, unlike in RecordingModeCommand.
		switch (Mode)
		{
			case "start":
				if (Interval < 0)
					return false;
				break;
			case "stop":
				_enable = false;
				return true;
			default:
				return false;
		}
		_enable = true;
		return true;
	}
	
	public override object ExecuteCommand()
	{
		ChannelCommand channelCommand;
		// When enabling, Interval minutes become milliseconds in long arithmetic, capped at
		// int.MaxValue; for example, 60 gives 3,600,000, while 40,000 gives 2,400,000,000 and is
		// capped.
		if (!_enable)
			channelCommand = new DisableRecordingCommand(ChannelId, RecordInitiatorTypes.User);
		else
			channelCommand = new EnableRecordingCommand(ChannelId, RecordInitiatorTypes.User, (int)System.Math.Min((long)Interval * 60 * 1000, int.MaxValue));

		ExecuteInternal(channelCommand);

		return null;
	}
}
