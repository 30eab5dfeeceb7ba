/*
 * Raises a generic external event on a channel. CanExecute requires a non-empty channel id and at
 * least one of SystemName or Information. The channel must also exist in config, be enabled, and
 * be hosted by this server. ExecuteAuthorizedCommand builds an ExternalEvent from SystemName,
 * Information and EventCode. It wraps the event as a channel CoreEvent and passes it to the
 * channel's ServerEventReceiver.
 */
using System;

using ConfigStorage;

using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Serialization;
using ConfigStorage.RequestProcessors;
using ConfigStorage.RequestProcessors.Storage;

public class ExternalEventProcessor : AuthorizedCommandProcessorBase
{
    public string SystemName;
    public string Information;
    public int EventCode;
    public System.Guid ChannelId;

    public ExternalEventProcessor(ICommonConfigReader commonConfigReader, IVideoServerBehaviour videoserverBehaviour)
        : base(commonConfigReader, videoserverBehaviour)
    { }

    public override bool CanExecute()
    {
        if (this.ChannelId == Guid.Empty)
        {
            return false;
        }

        // Either text field alone is enough; only both being null or empty rejects. EventCode is
        // not checked, so 0 is accepted.
        if (string.IsNullOrEmpty(this.SystemName) && string.IsNullOrEmpty(this.Information))
        {
            return false;
        }

        var ch = this.CommonConfigReader.GetCommonConfig()?.ChannelsConfig.GetChannel(this.ChannelId);

        if (ch == null || ch.IsDisabled || !ServerContext.HasServerChannel(this.ChannelId))
        {
            return false;
        }

        return true;
    }

    private RawEvent MakeEvent()
    {
        return new ExternalEvent()
        {
            SystemName = this.SystemName,
            Information = this.Information,
            EventCode = this.EventCode,
        };
    }

    protected override object ExecuteAuthorizedCommand(IChannelCommandHost request)
    {
        // A channel missing at execution time raises ExecuteException even though CanExecute found
        // it in config.
        var ch = request.GetRealTimeCameraChannel(this.ChannelId);
        if (ch == null)
        {
            throw new ExecuteException(string.Format("Не найден канал с идентификатором: {0}", this.ChannelId));
        }

        var serverReceiver = ch.EventReceiver as ServerEventReceiver;
        // When the receiver is not a ServerEventReceiver, nothing is sent and null is still
        // returned.
        if (serverReceiver != null)
        {
            RawEvent rawEvent = this.MakeEvent();

            var msgEvent = CoreEvent.CreateChannelEvent(this.ChannelId, rawEvent, InitiatorProvider.GetInitiator(), EventCategories.None);

            serverReceiver.GenerateEvent(msgEvent);
        }

        return null;
    }
}
