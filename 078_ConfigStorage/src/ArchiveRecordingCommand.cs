/*
 * Turns archive recording on or off for one channel at a user's request. CanExecute2 checks the
 * channel, the group's recording and archive rights and the mode, and stores in _enableRecording
 * whether to start. Execute2 reads that flag and sends an enable or disable command through the
 * channel context. The flag stays false unless CanExecute2 set it, so a call that skips
 * CanExecute2 disables recording.
 */
using Gardalor.ServerFunctionality;
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.ClientServer;
using Newtonsoft.Json;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json.Linq;
public class ArchiveRecordingCommand : UserRequestProcessor
{
	public Guid ChannelId = Guid.Empty;

	public string Mode;

	public int Interval = -1;

	private bool _enableRecording;

	public ArchiveRecordingCommand(ICommonConfigReader commonConfigReader, VideoserverBehaviour videoserverBehaviour)
		: base(commonConfigReader, videoserverBehaviour)
	{
	}

	public override bool CanExecute2()
	{
		if (ChannelId == Guid.Empty)
		{
			return false;
		}
		CommonConfig commonConfig = CommonConfigReader.GetCommonConfig();
		// With no config, the null-conditional yields a null channel and the method returns false,
		// so commonConfig is non-null wherever it is used below.
		SecChannel channel = commonConfig?.ChannelsConfig.GetChannel(ChannelId);
		if (channel == null || channel.IsDisabled)
		{
			return false;
		}
		if (!User.Group.CanManageRec)
		{
			return false;
		}
		if (!commonConfig.IsGrantedArchiveForGroup(User.Group, ChannelId))
		{
			return false;
		}
		// Mode must be exactly "start" or "stop", case-sensitive. Starting also needs an Interval
		// of at least 0, so the default of -1 rejects a start that gives none.
		switch (Mode)
		{
		case "start":
			if (Interval < 0)
			{
				return false;
			}
			_enableRecording = true;
			break;
		case "stop":
			_enableRecording = false;
			break;
		default:
			return false;
		}
		return true;
	}

	protected override object Execute2(ChannelContext context)
	{
		ChannelCommand channelCommand;
		if (_enableRecording)
		{
			// Minutes become milliseconds: an interval of 5 gives 300000. A large interval
			// is capped at int.MaxValue milliseconds.
			channelCommand = new EnableRecordingCommand(ChannelId, RecordInitiatorTypes.Default, (int)Math.Min((long)Interval * 60 * 1000, int.MaxValue));
		}
		else
		{
			channelCommand = new DisableRecordingCommand(ChannelId, RecordInitiatorTypes.Default);
		}
		context.ExecuteChannelCommand(channelCommand);
		return null;
	}
}
