/*
 * Relays the channel events of one channel id from its info channel to this receiver's own
 * listeners, and reports connection state as synthetic channel events. StartReceiving attaches to
 * the info channel returned by _ISJeIPBbZ4IQ63aggVuha6n6hZz, and also to the one from
 * _2HgAlC7Yx4vD4nylrNC4PHTGCtZ when the first is neither connected nor connecting. A disconnect of
 * any attached channel also attaches that second channel. StopReceiving detaches both channels
 * before stopping the base.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Common;

public class ChannelEventReceiver : EventReceiver
{
	public ChannelEventReceiver(Guid channelId) : base(channelId)
	{
	}

	/// <summary>
	/// Unchanged types return early. Otherwise the base stores the new types and the subscription
	/// is re-sent, but only to the channel from _ISJeIPBbZ4IQ63aggVuha6n6hZz.
	/// </summary>
	public override void ApplyChannelEventTypes(ChannelEventTypes receivingChannelEventTypes)
	{
		if (base.ReceivingChannelEventTypes == receivingChannelEventTypes)
		{
			return;
		}
		base.ApplyChannelEventTypes(receivingChannelEventTypes);
		InfoChannel._ISJeIPBbZ4IQ63aggVuha6n6hZz(base.ChannelId).SubscribeChannelEvents(new ChannelEventSubscription(base.ChannelId, receivingChannelEventTypes));
	}

	/// <summary>
	/// A second call while Active is a no-op. Whether the second channel is attached is decided
	/// once, from the first channel's state at this moment.
	/// </summary>
	public override void StartReceiving()
	{
		if (base.Active)
		{
			return;
		}
		base.Start();
		InfoChannel infoChannel = InfoChannel._ISJeIPBbZ4IQ63aggVuha6n6hZz(base.ChannelId);
		this.Subscribe(infoChannel);
		if (!infoChannel.IsConnected && !infoChannel.IsConnecting)
		{
			InfoChannel reserveInfoChannel = InfoChannel._2HgAlC7Yx4vD4nylrNC4PHTGCtZ(base.ChannelId);
			if (reserveInfoChannel != null)
			{
				this.Subscribe(reserveInfoChannel);
			}
		}
	}

	/// <summary>
	/// Registers the current event types, attaches the handlers, then fires a status event straight
	/// away. Listeners thus learn the present state without waiting for a Connected or Disconnected
	/// event.
	/// </summary>
	private void Subscribe(InfoChannel infoChannel)
	{
		infoChannel.SubscribeChannelEvents(new ChannelEventSubscription(base.ChannelId, base.ReceivingChannelEventTypes));
		// Each handler is removed before being added, so subscribing one channel twice leaves no
		// duplicate handlers.
		infoChannel.ChannelEventCame -= this.InfoChannelEventCame;
		infoChannel.ChannelEventCame += this.InfoChannelEventCame;
		infoChannel.Disconnected -= this.InfoChannelOnDisconnected;
		infoChannel.Disconnected += this.InfoChannelOnDisconnected;
		infoChannel.Connected -= this.InfoChannelOnConnected;
		infoChannel.Connected += this.InfoChannelOnConnected;
		// A channel that is still connecting falls through to the established-connection event
		// below.
		if (!infoChannel.IsConnected && !infoChannel.IsConnecting)
		{
			CoreEvent coreEvent = CoreEvent.CreateChannelEvent(base.ChannelId, new NoInfoChannelConnection(), InitiatorProvider.GetInitiator(SystemInitiatorTypes.System), EventCategories.All);
			this.GenerateEvent(coreEvent);
			return;
		}
		CoreEvent coreEvent2 = CoreEvent.CreateChannelEvent(base.ChannelId, new EstablishedInfoChannelConnectionEvent(), InitiatorProvider.GetInitiator(SystemInitiatorTypes.System), EventCategories.All);
		this.GenerateEvent(coreEvent2);
	}

	/// <summary>
	/// Both channels are detached whether or not they were attached. Removing a handler that was
	/// never added is a no-op in C#, so this is harmless.
	/// </summary>
	public override void StopReceiving()
	{
		if (!base.Active)
		{
			return;
		}
		InfoChannel infoChannel = InfoChannel._ISJeIPBbZ4IQ63aggVuha6n6hZz(base.ChannelId);
		this.Unsubscribe(infoChannel);
		InfoChannel reserveInfoChannel = InfoChannel._2HgAlC7Yx4vD4nylrNC4PHTGCtZ(base.ChannelId);
		if (reserveInfoChannel != null)
		{
			this.Unsubscribe(reserveInfoChannel);
		}
		base.Stop();
	}

	private void Unsubscribe(InfoChannel infoChannel)
	{
		// Unsubscribes all event types, not just the ones currently received.
		infoChannel.UnsubscribeEvents(new ChannelEventSubscription(base.ChannelId, ChannelEventTypes.All));
		infoChannel.Disconnected -= this.InfoChannelOnDisconnected;
		infoChannel.Connected -= this.InfoChannelOnConnected;
		infoChannel.ChannelEventCame -= this.InfoChannelEventCame;
	}

	private void GenerateEvent(CoreEvent coreEvent)
	{
		base.FireEvent(new NewChannelEventEventArgs(coreEvent, Guid.Empty));
	}

	private void InfoChannelOnConnected(object sender, EventArgs e)
	{
		CoreEvent coreEvent = CoreEvent.CreateChannelEvent(base.ChannelId, new EstablishedInfoChannelConnectionEvent(), InitiatorProvider.GetInitiator(SystemInitiatorTypes.System), EventCategories.All);
		this.GenerateEvent(coreEvent);
	}

	/// <summary>
	/// Each disconnect reports no connection and then attaches the second channel. Because
	/// Subscribe removes handlers before adding them, repeated disconnects do not stack handlers.
	/// </summary>
	private void InfoChannelOnDisconnected(object sender, EventArgs e)
	{
		CoreEvent coreEvent = CoreEvent.CreateChannelEvent(base.ChannelId, new NoInfoChannelConnection(), InitiatorProvider.GetInitiator(SystemInitiatorTypes.System), EventCategories.All);
		this.GenerateEvent(coreEvent);
		InfoChannel reserveInfoChannel = InfoChannel._2HgAlC7Yx4vD4nylrNC4PHTGCtZ(base.ChannelId);
		if (reserveInfoChannel != null)
		{
			this.Subscribe(reserveInfoChannel);
		}
	}

	/// <summary>
	/// Events whose ChEvent.ChannelId is not this receiver's channel are dropped.
	/// </summary>
	private void InfoChannelEventCame(object sender, NewChannelEventEventArgs newChannelEventEventArgs)
	{
		if (newChannelEventEventArgs.ChEvent.ChannelId == base.ChannelId)
		{
			base.FireEvent(newChannelEventEventArgs);
		}
	}
}
