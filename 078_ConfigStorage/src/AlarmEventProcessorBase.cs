/*
 * Raises an alarm event on a channel, with subclasses supplying only the event object through
 * MakeEvent. CanExecute must pass before Execute. It rejects an empty id and any channel that is
 * missing, disabled or not accessible, and it parses TimeStamp into EventTime. Execute finds the
 * live channel with the user's credentials and attaches Reason as the event comment. It then sends
 * the event as a client-initiated data event to the channel's ServerEventReceiver and returns
 * null.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor;
using ConfigStorage.RequestProcessors;

public abstract class AlarmEventProcessorBase : RealTimeChannelProcessorBase
{
	public string Reason;
	public Guid ChannelId;
	public string TimeStamp;

	private DateTime? _eventTime;

	public DateTime? EventTime
	{
		get { return _eventTime; }
		set { _eventTime = value; }
	}

	protected AlarmEventProcessorBase(CommandContext commandContext)
		: base(commandContext)
	{
	}

	public override bool CanExecute()
	{
		if (ChannelId == Guid.Empty)
		{
			return false;
		}

		var channel = CommonConfig.ChannelsConfig.GetChannel(ChannelId);
		if (channel == null || channel.IsDisabled || !ChannelRegistry.IsHaveAccess(ChannelId))
		{
			return false;
		}

		DateTime tmpDateTime;
		// A null or unparsable TimeStamp leaves EventTime as it was and does not reject the
		// command.
		if (DateTime.TryParse(TimeStamp, out tmpDateTime))
		{
			EventTime = tmpDateTime;
		}

		return true;
	}

	protected abstract RawEvent MakeEvent();

	public override object Execute()
	{
		var rtChannel = GetRealTimeCameraChannel(ChannelId);
		if (rtChannel == null)
		{
			throw new ExecuteException(string.Format("Не найден канал с идентификатором: {0}", ChannelId));
		}

		var serverEventReceiver = rtChannel.EventReceiver as ServerEventReceiver;
		// Receivers of any other type are skipped without error, so the command succeeds without
		// raising an event.
		if (serverEventReceiver != null)
		{
			var ev = MakeEvent();
			ev.Comment = Reason;

			var coreEv = CoreEvent.CreateChannelEvent(ChannelId, ev, InitiatorResolver.GetInitiator(SystemInitiatorTypes.Client), EventCategories.Data);
			serverEventReceiver.GenerateEvent(coreEv);
		}

		return null;
	}
}
