/*
 * Base for external alarm commands. Subclasses only supply the raw event through MakeEvent.
 * CanExecute requires a non-empty channel id and a channel that exists in config, is enabled, and
 * is hosted by this server. As a side effect it parses TimeStamp into EventTime.
 * ExecuteAuthorizedCommand looks up the live channel, copies Reason into the event's Comment,
 * wraps it as a channel CoreEvent and hands it to the channel's ServerEventReceiver.
 */
using System;

using ConfigStorage;

using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Serialization;
using ConfigStorage.RequestProcessors;
using ConfigStorage.RequestProcessors.Storage;

public abstract class ExternalAlarmProcessorBase : AuthorizedCommandProcessorBase
{
    public System.Guid ChannelId;
    public string Reason;
    public string TimeStamp;
    private DateTime? _eventTime;

    public DateTime? EventTime
    {
        get
        {
            return this._eventTime;
        }
        set
        {
            this._eventTime = value;
        }
    }

    protected ExternalAlarmProcessorBase(ICommonConfigReader commonConfigReader, IVideoServerBehaviour videoserverBehaviour)
        : base(commonConfigReader, videoserverBehaviour)
    { }

    /// <summary>
    /// Called once per execution, so each run sends a new event object.
    /// </summary>
    protected abstract RawEvent MakeEvent();

    public override bool CanExecute()
    {
        if (this.ChannelId == Guid.Empty)
        {
            return false;
        }
        var ch = this.CommonConfigReader.GetCommonConfig()?.ChannelsConfig.GetChannel(this.ChannelId);

        if (ch == null || ch.IsDisabled || !ServerContext.HasServerChannel(this.ChannelId))
        {
            return false;
        }

        DateTime startTime;
        // EventTime is assigned only when parsing succeeds; on failure it keeps whatever value it
        // already had.
        if (Gardalor.ClientServer.RawRequestProcessor.TryParseShortDateTimeString(this.TimeStamp, out startTime))
        {
            this.EventTime = startTime;
        }
        // Если что-то не так с timestamp, видимо, это не проигрывание, а запись,
        // поэтому ставим EventTime - null и в качестве времени события будет время сервера
        return true;
    }

    protected override object ExecuteAuthorizedCommand(IChannelCommandHost request)
    {
        // The channel is looked up again at execution. It can be absent even after CanExecute
        // passed, and then an ExecuteException is thrown.
        var ch = request.GetRealTimeCameraChannel(this.ChannelId);
        if (ch == null)
        {
            throw new ExecuteException(string.Format("Не найден канал с идентификатором: {0}", this.ChannelId));
        }

        // If the channel's receiver is not a ServerEventReceiver, no event is raised and the
        // command still returns null.
        var serverReceiver = ch.EventReceiver as ServerEventReceiver;
        if (serverReceiver != null)
        {
            RawEvent rawEvent = this.MakeEvent();
            rawEvent.Comment = this.Reason;

            var msgEvent = CoreEvent.CreateChannelEvent(this.ChannelId, rawEvent, InitiatorProvider.GetInitiator(), EventCategories.None);

            serverReceiver.GenerateEvent(msgEvent);
        }

        return null;
    }
}
