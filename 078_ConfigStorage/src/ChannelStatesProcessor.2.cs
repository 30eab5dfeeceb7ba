/*
 * Builds a state snapshot for each enabled channel whose live channel the current user can obtain.
 * Each snapshot holds the archive recording flag, one Stream per entry of the stream state copy,
 * and the analog camera connection flag. Enabled channels with no live channel are left out of the
 * list, so it can be shorter than the channel list or empty.
 */
using System.Collections.Generic;
using System.Linq;
using ConfigStorage.RequestProcessors.ServerSideCommandsProcessors;

public class ChannelStatesProcessor : RealTimeChannelProcessorBase
{
	public ChannelStatesProcessor(CommandContext commandContext)
		: base(commandContext)
	{
	}

	public override object Execute()
	{
		var list = new List<ChannelState>();
		foreach (var channel in CommonConfig.ChannelsConfig.SecChannels.Where(x => x.IsDisabled == false))
		{
            var rtChannel = GetRealTimeCameraChannel(channel.Id);
            if (rtChannel != null)
            {
                var streamInfos = rtChannel.State.GetStreamStateCopy().Select(pair => new Stream(pair.Key, pair.Value)).ToArray();
                var channelState = new ChannelState(channel.Id, rtChannel.State.ArchiveRec, streamInfos, rtChannel.State.IsAnalogCameraConnected);
                list.Add(channelState);
            }
		}

		return list;
	}
}
