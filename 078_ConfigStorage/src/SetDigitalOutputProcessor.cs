/*
 * Sets one digital output on a channel. It resolves ChannelId through the user-filtered host and
 * throws an ExecuteException naming the id if no channel is found. Otherwise it sends a
 * SetDigitalOutputCommand built from OutputIndex and OutputValue and returns null.
 */
using System;
using Gardalor.Config;
using Gardalor.IpDevices.Commands;
using ConfigStorage.RequestProcessors;

public class SetDigitalOutputProcessor : AuthorizedCommandProcessorBase
{

    public Guid ChannelId = Guid.Empty;
    public int OutputValue = 0;
    public int OutputIndex = 0;

    public SetDigitalOutputProcessor(ICommonConfigReader commonConfigReader, IVideoServerBehaviour videoserverBehaviour)
        : base(commonConfigReader, videoserverBehaviour)
    {
    }

    protected override object ExecuteAuthorizedCommand(IChannelCommandHost execContext)
    {
        var channel = execContext.GetRealTimeCameraChannel(ChannelId);
        if (channel == null)
            throw new ExecuteException(string.Format("Не найден канал с идентификатором: {0}", ChannelId));
        var setDigitalOutputCommand = new SetDigitalOutputCommand(OutputIndex, OutputValue);
        // Passes true here, whereas the plain channel command path in
        // AuthorizedCommandProcessorBase passes false.
        channel.ExecCommand(setDigitalOutputCommand, true);

        return null;
    }
}
