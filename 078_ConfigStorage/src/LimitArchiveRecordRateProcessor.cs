/*
 * Sends a LimitArchiveRecordRateCommand, marked as operator-initiated, for a channel with the
 * requested interval. CanExecute checks only that a channel id is set and that Interval is not
 * negative. There is no config or channel-state check here.
 */
using System;
using ConfigStorage;
using Gardalor.Config;
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Serialization;
using Gardalor;
using Gardalor.Archiving;

using ConfigStorage.RequestProcessors;
using ConfigStorage.RequestProcessors.ServerSideCommandsProcessors;
using ConfigStorage.RequestProcessors.Storage;

public class LimitArchiveRecordRateProcessor : AuthorizedCommandProcessorBase
{
    public System.Guid ChannelId = Guid.Empty;
    /// <summary>
    /// Defaults to -1 so that a request without an interval fails CanExecute; 0 is accepted.
    /// </summary>
    public int Interval = -1;

    public LimitArchiveRecordRateProcessor(ICommonConfigReader commonConfigReader, IVideoServerBehaviour videoserverBehaviour)
        : base(commonConfigReader, videoserverBehaviour)
    { }

    public override bool CanExecute()
    {
        if (ChannelId == Guid.Empty)
        {
            return false;
        }

        if (Interval < 0)
        {
            return false;
        }

        return true;
    }

    protected override object ExecuteAuthorizedCommand(IChannelCommandHost request)
    {
        var command = new LimitArchiveRecordRateCommand(ChannelId, RecordInitiatorTypes.Operator, Interval, false);
        request.ExecuteChannelCommand(command);

        return null;
    }
}
