/*
 * Starts or stops recording on a channel at an operator's request. CanExecute requires a channel
 * that exists in config and is not disabled, plus the CanManageRec group right. It also decodes
 * Mode into _isOn, so it must run first. Execution sends either a DisableRecordingCommand or an
 * EnableRecordingCommand built from Interval.
 */
using System;
using ConfigStorage;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices.Commands;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Serialization;
using ConfigStorage.RequestProcessors.Storage;
using ConfigStorage;

public class ToggleRecordingCommandProcessor : AuthorizedCommandProcessorBase
{
    public System.Guid ChannelId = Guid.Empty;
    public string Mode;
    public int Interval = -1;
    private bool _isOn;

    public ToggleRecordingCommandProcessor(ICommonConfigReader commonConfigReader, IVideoServerBehaviour videoserverBehaviour)
        : base(commonConfigReader, videoserverBehaviour)
    { }

    public override bool CanExecute()
    {
        if (this.ChannelId == Guid.Empty)
        {
            return false;
        }
        var ch = this.CommonConfigReader.GetCommonConfig()?.ChannelsConfig.GetChannel(this.ChannelId);

        if (ch == null || ch.IsDisabled)
        {
            return false;
        }

        if (!this.User.Group.CanManageRec)
        {
            return false;
        }

        // Mode matches case-sensitively: only "start" and "stop" are accepted. "stop" ignores
        // Interval, while "start" needs Interval of 0 or more.
        switch (Mode)
        {
            case "start":
                if (Interval < 0)
                {
                   return false;
                }
                break;
            case "stop":
                this._isOn = false;
                return true;
            default:
                return false;
        }
        this._isOn = true;

        return true;
    }

    protected override object ExecuteAuthorizedCommand(IChannelCommandHost request)
    {

        ChannelCommand command;
        if (!this._isOn)
        {
            command = new DisableRecordingCommand(ChannelId, RecordInitiatorTypes.Operator);
        }
        else
        {
            // Interval is capped at int.MaxValue / 60000 = 35791 before being multiplied by 60 ×
            // 1000, so the product never overflows. For example, 10 gives 600000, while 100000 is
            // capped and gives 2147460000.
            command = new EnableRecordingCommand(ChannelId, RecordInitiatorTypes.Operator, Math.Min(Interval, int.MaxValue / (60 * 1000)) * 60 * 1000);
        }

        request.ExecuteChannelCommand(command);

        return null;
    }
}
