/*
 * Relays channel events from InfoChannel objects looked up by this receiver's channel id to the
 * receiver's own listeners, and turns connection changes into NoInfoChannelConnection or
 * EstablishedInfoChannelConnectionEvent core events. StartReceiving attaches to the channel from
 * _gkOcDkSa0Ww5B9iTmi77iQJJd8X. If that channel is neither connected nor connecting, it also
 * attaches to the channel from _RuhWoxNLOB3BZjdidlmh1bpwAWx, and a lost connection attaches that
 * one as well. StopReceiving detaches from both, and the base Active flag turns repeated start or
 * stop calls into no-ops.
 */
using Gardalor;
using System;
using Gardalor.RealTimeFrameProviding;

public class ChannelEventReceiver : EventReceiver
{
	private readonly bool _option;

	public ChannelEventReceiver(Guid channelId, bool option = false)
		: base(channelId)
	{
		_option = option;
	}

	public override void ApplyChannelEventTypes(ChannelEventTypes receivingChannelEventTypes)
	{
		// Equal types return early so no redundant subscription is sent; only the channel from
		// _gkOcDkSa0Ww5B9iTmi77iQJJd8X gets the new subscription, not the second channel.
		if (base.ReceivingChannelEventTypes == receivingChannelEventTypes)
		{
			return;
		}
		base.ApplyChannelEventTypes(receivingChannelEventTypes);
		InfoChannel._gkOcDkSa0Ww5B9iTmi77iQJJd8X(base.ChannelId).SubscribeChannelEvents(new ChannelEventSubscription(base.ChannelId, receivingChannelEventTypes));
	}

	public override void StartReceiving()
	{
		if (base.Active)
		{
			return;
		}
		// Start runs before any attaching; StopReceiving mirrors this by calling Stop only after
		// both channels are detached.
		base.Start();
		InfoChannel infoChannel = InfoChannel._gkOcDkSa0Ww5B9iTmi77iQJJd8X(base.ChannelId);
		AttachToChannel(infoChannel);
		if (!infoChannel.IsConnected && !infoChannel.IsConnecting)
		{
			InfoChannel secondaryChannel = InfoChannel._RuhWoxNLOB3BZjdidlmh1bpwAWx(base.ChannelId);
			if (secondaryChannel != null)
			{
				AttachToChannel(secondaryChannel);
			}
		}
	}

	private void AttachToChannel(InfoChannel channel)
	{
		// Removing each handler before adding it keeps exactly one subscription per handler, even
		// when the same channel is attached again, as OnChannelConnectionLost may do.
		channel.ChannelEventCame -= InfoChannelEventCame;
		channel.ChannelEventCame += InfoChannelEventCame;
		channel.ConnectionLost -= OnChannelConnectionLost;
		channel.ConnectionLost += OnChannelConnectionLost;
		channel.Connected -= OnChannelConnected;
		channel.Connected += OnChannelConnected;
		channel.SubscribeChannelEvents(new ChannelEventSubscription(base.ChannelId, base.ReceivingChannelEventTypes));
		EventInitiator initiotor = InitiatorProvider.GetInitiator(SystemInitiatorTypes.FrameProvider);
		// Each attach generates exactly one event: NoInfoChannelConnection when the channel is
		// idle, otherwise an established event whose IsJustStarted is true while still connecting
		// and false once connected.
		bool flag = channel.IsConnecting;
		if (!channel.IsConnected && !flag)
		{
			NoInfoChannelConnection noInfoChannelConnection = new NoInfoChannelConnection();
			CoreEvent ev2 = CoreEvent.CreateChannelEvent(base.ChannelId, noInfoChannelConnection, initiotor);
			GenerateEvent(ev2);
			return;
		}
		EstablishedInfoChannelConnectionEvent establishedInfoChannelConnectionEvent = new EstablishedInfoChannelConnectionEvent
		{
			IsJustStarted = flag
		};
		CoreEvent ev3 = CoreEvent.CreateChannelEvent(base.ChannelId, establishedInfoChannelConnectionEvent, initiotor);
		GenerateEvent(ev3);
	}

	public override void StopReceiving()
	{
		if (!base.Active)
		{
			return;
		}
		InfoChannel infoChannel = InfoChannel._gkOcDkSa0Ww5B9iTmi77iQJJd8X(base.ChannelId);
		DetachFromChannel(infoChannel);
		// The second channel is detached even if StartReceiving never attached it; removing
		// handlers that were never added has no effect.
		InfoChannel secondaryChannel = InfoChannel._RuhWoxNLOB3BZjdidlmh1bpwAWx(base.ChannelId);
		if (secondaryChannel != null)
		{
			DetachFromChannel(secondaryChannel);
		}
		base.Stop();
	}

	private void DetachFromChannel(InfoChannel channel)
	{
		channel.UnsubscribeEvents(new ChannelEventSubscription(base.ChannelId, ChannelEventTypes.All));
		channel.ConnectionLost -= OnChannelConnectionLost;
		channel.Connected -= OnChannelConnected;
		channel.ChannelEventCame -= InfoChannelEventCame;
	}

	private void GenerateEvent(CoreEvent coreEvent)
	{
		FireEvent(new NewChannelEventEventArgs(coreEvent));
	}

	private void OnChannelConnected(object sender, EventArgs e)
	{
		EstablishedInfoChannelConnectionEvent establishedInfoChannelConnectionEvent = new EstablishedInfoChannelConnectionEvent();
		CoreEvent ev = CoreEvent.CreateChannelEvent(base.ChannelId, establishedInfoChannelConnectionEvent, InitiatorProvider.GetInitiator(SystemInitiatorTypes.FrameProvider));
		GenerateEvent(ev);
	}

	private void OnChannelConnectionLost(object sender, EventArgs e)
	{
		NoInfoChannelConnection noInfoChannelConnection = new NoInfoChannelConnection();
		CoreEvent ev = CoreEvent.CreateChannelEvent(base.ChannelId, noInfoChannelConnection, InitiatorProvider.GetInitiator(SystemInitiatorTypes.FrameProvider));
		GenerateEvent(ev);
		// Every loss, from either attached channel, re-attaches this channel, which re-subscribes
		// it and emits one more connection event after the NoInfoChannelConnection above.
		InfoChannel infoChannel = InfoChannel._RuhWoxNLOB3BZjdidlmh1bpwAWx(base.ChannelId);
		if (infoChannel != null)
		{
			AttachToChannel(infoChannel);
		}
	}

	private void InfoChannelEventCame(object sender, NewChannelEventEventArgs newChannelEventEventArgs)
	{
		// Only events whose ChannelId matches this receiver are forwarded; any other event is
		// dropped silently.
		if (newChannelEventEventArgs.ChEvent.ChannelId == base.ChannelId)
		{
			FireEvent(newChannelEventEventArgs);
		}
	}
}
