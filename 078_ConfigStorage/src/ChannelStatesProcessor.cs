/*
 * Builds a state entry for each enabled channel in the common config that the host can resolve to
 * a real-time channel. Each entry holds the channel's archive recording flag, its analog camera
 * connection flag and a copy of its stream states.
 */
using System.Linq;
using Gardalor.Config;
using ConfigStorage.RequestProcessors.ServerSideCommandsProcessors;

public class ChannelStatesProcessor : AuthorizedCommandProcessorBase
{
    public ChannelStatesProcessor(ICommonConfigReader commonConfigReader,
        IVideoServerBehaviour videoserverBehaviour) : base(commonConfigReader, videoserverBehaviour)
    {
    }

    protected override object ExecuteAuthorizedCommand(IChannelCommandHost execContext)
    {
        // A channel for which the host returns null is left out of the list instead of causing an
        // error, so the result can be shorter than the enabled channel count.
        var states = (from channel in CommonConfigReader.GetCommonConfig().ChannelsConfig.SecChannels.Where(x => !x.IsDisabled)
            let rtCameraChannel = execContext.GetRealTimeCameraChannel(channel.Id)
            where rtCameraChannel != null
            let streamStates = rtCameraChannel.State.GetStreamStateCopy().Select(pair => new Stream(pair.Key, pair.Value)).ToArray()
            select new ConfigStorage.RequestProcessors.ServerSideCommandsProcessors.ChannelState(channel.Id, rtCameraChannel.State.ArchiveRec, streamStates, rtCameraChannel.State.IsAnalogCameraConnected)).ToList();

        return states;
    }
}
