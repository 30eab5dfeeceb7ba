/*
 * Reports whether a channel's archive holds a frame at a requested time. CanExecute needs a
 * channel id and SearchTime, and an existing, enabled channel. For non-administrators it also
 * needs the user's group to be absent from the channel's ForbiddenGroupsRT list. ExecuteCommand
 * opens an ArchiveFrameSearch and asks for one frame before SearchTime. It returns a
 * CheckArchiveResult carrying that frame's timestamp, or an empty result.
 */
using System;
using System.Linq;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.NewArchive;

using ConfigStorage.RequestProcessors.ServerSideCommandsProcessors;

public class CheckArchiveCommand : RealTimeChannelProcessorBase
{
	public Guid ChannelId = Guid.Empty;
	public DateTime? SearchTime;

	private readonly ArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
	public CheckArchiveCommand(ArchiveFramesReceiverFabric archiveFramesReceiverFabric, CommandContext context)
		: base(context)
	{
		_archiveFramesReceiverFabric = archiveFramesReceiverFabric;
	}

	public override bool CanExecute()
	{
		if (ChannelId == Guid.Empty || SearchTime == null)
			return false;

		Gardalor.Config.SecChannel channel = ClientConfigProvider.CommonConfig.GetChannel(ChannelId);
		if (channel == null || channel.IsDisabled)
			return false;

		// Administrators return here, so they never reach the group check below.
		if (ClientConfigProvider.IsAdministrator())
			return true;
		
		if (CommonConfig.ChannelsBindings[ChannelId].ForbiddenGroupsRT.Select(g => g.Id).Contains(User.Group.Id))
		    return false;

		return true;
	}

	/// <summary>
	/// Реализация конкретной команды, Обертка камеры вызывается ТОЛЬКО в рамках команды
	/// </summary>
	public override object ExecuteCommand()
	{
		// The search object is disposed when the using block ends, on both the found and the
		// empty-result paths.
		using (ArchiveFrameSearch frameSearch = new ArchiveFrameSearch(_archiveFramesReceiverFabric, ChannelId, User, null, false))
		{
			// Requests a single backward step from SearchTime, waiting up to 60000 for it.
			ArchiveFrameResult frameWrapper = frameSearch.GetNextFrames(
																				needBlack: true,
																				secondsToWait: 1,
																				isPreviewMode: false,
																				updateStats: false,
																				stepCount: 1,
																				timeout: 60000,
																				eventId: Guid.Empty,
																				searchType: SearchTypes.BeforeSpecified,
																				seekTime: SearchTime,
																				playForward: false,
																				silentMode: false,
																				frameAfterTimestamp: true
																			);

			// A frame more than one second from SearchTime counts as absent; for example, a
			// SearchTime of 12:00:00 and a frame at 11:59:58.5 differ by 1.5 s and give the empty
			// result.
			if (frameWrapper == null || frameWrapper.frame == null || frameWrapper.frame.FrameWrapper == null || Math.Abs((frameWrapper.frame.FrameWrapper.TimeStamp - SearchTime.Value).TotalSeconds) > 1)

				return new CheckArchiveResult();
			return new CheckArchiveResult(frameWrapper.frame.FrameWrapper.TimeStamp);
		}
	}
}
