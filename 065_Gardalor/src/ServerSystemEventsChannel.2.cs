/*
 * Collects system events from every info channel and redistributes them to this channel's
 * subscribers. Server-side system events are sent through a SystemEventSender.
 */
using Gardalor.RealTimeFrameProviding;

public class ServerSystemEventsChannel : Gardalor.RealTimeFrameProviding.RealTimeSystemEventsChannel, IServerSystemEventsChannel, IServerEventGenerator, Gardalor.RealTimeFrameProviding.IRealTimeSystemEventsChannel
{
    private readonly SystemEventSender _systemEventSender;

    public ServerSystemEventsChannel()
    {
        _systemEventSender = new SystemEventSender();
    }

    public void GenerateSystemEventOnServer(Gardalor.RealTimeFrameProviding.CoreEvent coreEvent)
    {
        _systemEventSender.GenerateSystemEventOnServer(coreEvent);
    }

    protected override void UpdateSubscriptions(bool subscribe)
    {
        // Every update pushes the current selection for all subscribers to each info channel.
        // Subscribing attaches the handler once, by removing it and then adding it. Unsubscribing
        // detaches it only when SystemEventsSubscribersMap is empty, so the remaining subscribers
        // keep getting events.
        foreach (InfoChannel infoChannel in InfoChannel.GetAllInfoChannels())
        {
            infoChannel.SubscribeSystemEventsSelected(SelectedItemsForAllSubscribers);
            if (subscribe)
            {
                infoChannel.SystemEventCame -= new Gardalor.RealTimeFrameProviding.NewChannelEventEventHandler(InfoChannelOnSystemEventCame);
                infoChannel.SystemEventCame += new Gardalor.RealTimeFrameProviding.NewChannelEventEventHandler(InfoChannelOnSystemEventCame);
            }
            else if (SystemEventsSubscribersMap.Count == 0)
            {
                infoChannel.SystemEventCame -= new Gardalor.RealTimeFrameProviding.NewChannelEventEventHandler(InfoChannelOnSystemEventCame);
            }
        }
    }

    private void InfoChannelOnSystemEventCame(object sender, Gardalor.RealTimeFrameProviding.NewChannelEventEventArgs newChannelEventEventArgs)
    {
        // The sending info channel is passed on as the sender.
        base.DistributeSystemEvent(sender, newChannelEventEventArgs);
    }
}
