/*
 * Raises an external-system event carrying SystemName, Information and EventCode on a channel.
 * CanExecute needs a non-empty channel id, at least one of SystemName or Information, and a
 * channel that exists, is enabled and is accessible. Execute finds the live channel with the
 * user's credentials and throws if it is absent. It then passes a client-initiated data event to
 * the channel's ServerEventReceiver, does nothing for other receiver types and returns null.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor;
using ConfigStorage.RequestProcessors;

public class ExternalEventProcessor : RealTimeChannelProcessorBase
{
	public string SystemName;
	public string Information;
	public int EventCode;

	public Guid ChannelId;

	public ExternalEventProcessor(CommandContext commandContext)
		: base(commandContext)
	{
	}

	public override bool CanExecute()
	{
		if (ChannelId == Guid.Empty)
		{
			return false;
		}

		// The command is rejected only when both are null or empty. For example, SystemName ""
		// with Information "door" passes, and EventCode is never checked.
		if (string.IsNullOrEmpty(SystemName) && string.IsNullOrEmpty(Information))
		{
			return false;
		}

		var channel = CommonConfig.ChannelsConfig.GetChannel(ChannelId);
		if (channel == null || channel.IsDisabled || !ChannelRegistry.IsHaveAccess(ChannelId))
		{
			return false;
		}

		return true;
	}

	private RawEvent MakeEvent()
	{
		var ev = new ExternalEvent
			{
				SystemName = SystemName,
				Information = Information,
				EventCode = EventCode
			};

		return ev;
	}

	public override object Execute()
	{
		var rtChannel = GetRealTimeCameraChannel(ChannelId);
		if (rtChannel == null)
		{
			throw new ExecuteException(string.Format("Не найден канал с идентификатором: {0}", ChannelId));
		}

		var serverEventReceiver = rtChannel.EventReceiver as ServerEventReceiver;
		if (serverEventReceiver != null)
		{
			var ev = MakeEvent();
			var coreEv = CoreEvent.CreateChannelEvent(ChannelId, ev, InitiatorResolver.GetInitiator(SystemInitiatorTypes.Client), EventCategories.Data);
			serverEventReceiver.GenerateEvent(coreEv);
		}

		return null;
	}
}
