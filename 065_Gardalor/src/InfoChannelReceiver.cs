/*
 * Feeds one channel's events from its info channel and falls back to a reserving info channel.
 * StartReceiving and StopReceiving bracket the work and are guarded by the base Active flag.
 * Subscribing attaches the event and connection handlers, registers the wanted event types and
 * fires a connection status event at once. A disconnect fires a no-connection event and subscribes
 * to the reserving channel. Events from either channel are passed on only when their ChannelId
 * matches.
 */
using System;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class InfoChannelReceiver : Gardalor.RealTimeFrameProviding.EventReceiver
{
    private readonly bool _isReserved;

    public InfoChannelReceiver(Guid channelId, bool isReserved = false) : base(channelId)
    {
        _isReserved = isReserved;
    }

    public override void ApplyChannelEventTypes(Gardalor.RealTimeFrameProviding.ChannelEventTypes receivingChannelEventTypes)
    {
        // Unchanged types return early, so no redundant subscription is sent to the info channel.
        if (base.ReceivingChannelEventTypes == receivingChannelEventTypes)
        {
            return;
        }
        base.ApplyChannelEventTypes(receivingChannelEventTypes);
        // Only the primary info channel gets the new types; a reserving channel subscribed earlier
        // keeps the types it was given then.
        InfoChannel.GetInfoChannelByObjectId(base.ChannelId).SubscribeChannelEvents(new Gardalor.RealTimeFrameProviding.ChannelEventSubscription(base.ChannelId, receivingChannelEventTypes));
    }

    public override void StartReceiving()
    {
        if (base.Active)
        {
            return;
        }
        base.Start();
        InfoChannel infoChannel = InfoChannel.GetInfoChannelByObjectId(base.ChannelId);
        SubscribeToInfoChannel(infoChannel);
        // The reserving channel is tried only when the primary is neither connected nor
        // connecting. Otherwise only the primary is used until it disconnects.
        if (!infoChannel.IsConnected && !infoChannel.IsConnecting)
        {
            InfoChannel reservingChannel = InfoChannel.GetByReservingChannel(base.ChannelId);
            if (reservingChannel != null)
            {
                SubscribeToInfoChannel(reservingChannel);
            }
        }
    }

    private void SubscribeToInfoChannel(InfoChannel infoChannel)
    {
        // Removing each handler before adding it keeps exactly one attachment, so repeated calls,
        // such as one per disconnect, don't deliver events twice.
        infoChannel.ChannelEventCame -= new Gardalor.RealTimeFrameProviding.NewChannelEventEventHandler(InfoChannelEventCame);
        infoChannel.ChannelEventCame += new Gardalor.RealTimeFrameProviding.NewChannelEventEventHandler(InfoChannelEventCame);
        infoChannel.Disconnected -= new System.EventHandler(OnInfoChannelConnectionBroken);
        infoChannel.Disconnected += new System.EventHandler(OnInfoChannelConnectionBroken);
        infoChannel.Connected -= new System.EventHandler(OnInfoChannelConnected);
        infoChannel.Connected += new System.EventHandler(OnInfoChannelConnected);
        infoChannel.SubscribeChannelEvents(new Gardalor.RealTimeFrameProviding.ChannelEventSubscription(base.ChannelId, base.ReceivingChannelEventTypes));
        Gardalor.RealTimeFrameProviding.EventInitiator initiator = InitiatorProvider.GetInitiator(Gardalor.SystemInitiatorTypes.ServerApplication);
        // IsConnecting is read once, so the branch and IsJustStarted both use the same value.
        bool isConnecting = infoChannel.IsConnecting;
        Gardalor.RealTimeFrameProviding.NoInfoChannelConnection noConnectionEvent;
        Gardalor.RealTimeFrameProviding.CoreEvent coreEvent;
        // The status event describes the channel just subscribed, which may be the reserving one,
        // but it is always tagged with this receiver's ChannelId. Example: a channel that is still
        // connecting yields an established event with IsJustStarted true, and a connected one
        // yields it with false.
        if (!infoChannel.IsConnected && !isConnecting)
        {
            noConnectionEvent = new Gardalor.RealTimeFrameProviding.NoInfoChannelConnection();
            coreEvent = Gardalor.RealTimeFrameProviding.CoreEvent.CreateChannelEvent(base.ChannelId, noConnectionEvent, initiator, Gardalor.RealTimeFrameProviding.EventCategories.Default);
            GenerateEvent(coreEvent);
        }
        else
        {
            Gardalor.RealTimeFrameProviding.EstablishedInfoChannelConnectionEvent establishedEvent = new Gardalor.RealTimeFrameProviding.EstablishedInfoChannelConnectionEvent();
            establishedEvent.IsJustStarted = isConnecting;
            Gardalor.RealTimeFrameProviding.CoreEvent ev = Gardalor.RealTimeFrameProviding.CoreEvent.CreateChannelEvent(base.ChannelId, establishedEvent, initiator, Gardalor.RealTimeFrameProviding.EventCategories.Default);
            GenerateEvent(ev);
        }
    }

    public override void StopReceiving()
    {
        if (!base.Active)
        {
            return;
        }

        InfoChannel infoChannel = InfoChannel.GetInfoChannelByObjectId(base.ChannelId);
        // Both channels are released whether or not the reserving one was subscribed, since
        // removing a handler that was never attached leaves a C# event unchanged.
        UnsubscribeFromInfoChannel(infoChannel);
        InfoChannel reservingChannel = InfoChannel.GetByReservingChannel(base.ChannelId);
        if (reservingChannel != null)
        {
            UnsubscribeFromInfoChannel(reservingChannel);
        }
        // The base stop comes last, after every handler is detached.
        base.Stop();
    }

    private void UnsubscribeFromInfoChannel(InfoChannel infoChannel)
    {
        // All event types are unsubscribed, whatever ReceivingChannelEventTypes held.
        infoChannel.UnsubscribeEvents(new Gardalor.RealTimeFrameProviding.ChannelEventSubscription(base.ChannelId, Gardalor.RealTimeFrameProviding.ChannelEventTypes.All));
        infoChannel.Disconnected -= new System.EventHandler(OnInfoChannelConnectionBroken);
        infoChannel.Connected -= new System.EventHandler(OnInfoChannelConnected);
        infoChannel.ChannelEventCame -= new Gardalor.RealTimeFrameProviding.NewChannelEventEventHandler(InfoChannelEventCame);
    }

    private void GenerateEvent(Gardalor.RealTimeFrameProviding.CoreEvent coreEvent)
    {
        base.FireEvent(new Gardalor.RealTimeFrameProviding.NewChannelEventEventArgs(coreEvent, Guid.Empty));
    }

    private void OnInfoChannelConnected(object sender, System.EventArgs e)
    {
        // Unlike the status event in SubscribeToInfoChannel, this one leaves IsJustStarted at its
        // default.
        Gardalor.RealTimeFrameProviding.CoreEvent ev = Gardalor.RealTimeFrameProviding.CoreEvent.CreateChannelEvent(base.ChannelId, new Gardalor.RealTimeFrameProviding.EstablishedInfoChannelConnectionEvent(), InitiatorProvider.GetInitiator(Gardalor.SystemInitiatorTypes.ServerApplication), Gardalor.RealTimeFrameProviding.EventCategories.Default);
        GenerateEvent(ev);
    }

    private void OnInfoChannelConnectionBroken(object sender, System.EventArgs e)
    {
        Gardalor.RealTimeFrameProviding.CoreEvent ev = Gardalor.RealTimeFrameProviding.CoreEvent.CreateChannelEvent(base.ChannelId, new Gardalor.RealTimeFrameProviding.NoInfoChannelConnection(), InitiatorProvider.GetInitiator(Gardalor.SystemInitiatorTypes.ServerApplication), Gardalor.RealTimeFrameProviding.EventCategories.Default);
        GenerateEvent(ev);
        // Failover: after a disconnect the reserving channel is subscribed, which also fires that
        // channel's current status event.
        InfoChannel reservingChannel = InfoChannel.GetByReservingChannel(base.ChannelId);
        if (reservingChannel != null)
        {
            SubscribeToInfoChannel(reservingChannel);
        }
    }

    private void InfoChannelEventCame(object sender, Gardalor.RealTimeFrameProviding.NewChannelEventEventArgs newChannelEventEventArgs)
    {
        // An info channel can carry events for other channels, so only those matching this
        // receiver's channel are forwarded.
        if (newChannelEventEventArgs.ChEvent.ChannelId == base.ChannelId)
        {
            base.FireEvent(newChannelEventEventArgs);
        }
    }
}
