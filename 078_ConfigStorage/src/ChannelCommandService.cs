/*
 * Provides a channel command host with no user filtering. Channels are looked up directly from
 * ServerContext by id, and a command goes to the found channel, or an ExecuteException naming the
 * id is thrown when none is found.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Commands;
using ConfigStorage.RequestProcessors;

internal class ChannelCommandService : IService, CommandContext, IChannelCommandHost
{
    public IMcLogger Logger { get { return _logger; } }
    private readonly IMcLogger _logger;
    public ChannelCommandService(IMcLogger logger)
    {
        _logger = logger;
    }

    public void ExecuteChannelCommand(ChannelCommand channelCommand)
    {
        var channelId = channelCommand.ChannelId;
        var channel = GetRealTimeCameraChannel(channelId);

        if (channel == null)
            throw new ExecuteException(string.Format("Не найден канал с идентификатором: {0}", channelId));

        // The false flag is the same value AuthorizedCommandProcessorBase passes when it forwards
        // a channel command.
        channel.ExecCommand(channelCommand, false);
    }

    public RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId)
    {
        var channel = ServerContext.GetServerRealTimeCameraChannel(channelId);
        return channel;
    }
}
