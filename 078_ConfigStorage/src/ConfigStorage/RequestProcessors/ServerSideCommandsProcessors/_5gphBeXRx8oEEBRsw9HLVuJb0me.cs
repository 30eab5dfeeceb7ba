/*
 * Answers whether a channel's archive holds a frame at a requested time. CanExecute2 requires a
 * channel id, a SearchTime and an enabled channel, plus either global archive access or an archive
 * grant for the user. Execute2 opens an archive frame receiver for that channel and asks for the
 * frame at SearchTime by exact timestamp. It reports that frame's timestamp, or an empty result.
 */
using Gardalor.ServerFunctionality;
using Gardalor;
using System;
using Gardalor.Config;
using Gardalor.ClientServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Gardalor.NewArchive;
using System.Xml.Serialization;
using ConfigStorage.RequestProcessors.ServerSideCommandsProcessors;

public class ArchiveCheckCommand : UserRequestProcessor
{
	public Guid ChannelId = Guid.Empty;

	public DateTime? SearchTime;

	private readonly ArchiveFramesReceiverFactory _archiveFramesReceiverFactory;

	public ArchiveCheckCommand(ICommonConfigReader commonConfigReader, ArchiveFramesReceiverFactory archiveFramesReceiverFabric, VideoserverBehaviour videoserverBehaviour)
		: base(commonConfigReader, videoserverBehaviour)
	{
		_archiveFramesReceiverFactory = archiveFramesReceiverFabric;
	}

	public override bool CanExecute2()
	{
		if (ChannelId == Guid.Empty || !SearchTime.HasValue)
		{
			return false;
		}
		CommonConfig commonConfig = CommonConfigReader.GetCommonConfig();
		SecChannel channel = commonConfig?.ChannelsConfig.GetChannel(ChannelId);
		if (channel == null || channel.IsDisabled)
		{
			return false;
		}
		if (ArchiveAccessControl.HasGlobalArchiveAccess())
		{
			return true;
		}
		if (!commonConfig.IsGrantedArchiveForUser(User, ChannelId))
		{
			return false;
		}
		return true;
	}

	protected override object Execute2(ChannelContext context)
	{
		using (ArchiveFramesReceiver receiver = new ArchiveFramesReceiver(_archiveFramesReceiverFactory, ChannelId, User, null, silentMode: false))
		{
			ArchiveFrameResult result = receiver.GetNextFrames(true, 1.0, false, false, 1, 60000, Guid.Empty, SearchTypes.EXACT_TIMESTAMP, SearchTime, false, false, true);
			// A frame counts only within one second of SearchTime: searching 10:00:00 and getting
			// 10:00:01.5 differs by 1.5 s and gives the empty result. SearchTime is non-null here
			// because CanExecute2 requires it.
			if (result == null || result.frame == null || result.frame.FrameWrapper == null || Math.Abs((result.frame.FrameWrapper.TimeStamp - SearchTime.GetValueOrDefault()).TotalSeconds) > 1.0)
			{
				return new CheckArchiveResult();
			}
			return new CheckArchiveResult(result.frame.FrameWrapper.TimeStamp);
		}
	}
}
