/*
 * Routes generated core events and manages subscriptions to system events. System events go to the
 * client system-events channel, and other events go to the real-time camera channel for their
 * channel id. Subscriptions are keyed by subscriber id, and each id is recorded in _subscriberIds
 * so that UnsubscribeAll can remove it. Every access to that list happens under _syncRoot.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class SystemEventSubscriptionManager : ISystemEventSubscriptionManager
{
    private readonly IServerEventGenerator _systemEventsChannel;
    private readonly IRtChannelsController _rtChannelsController;
    /// <summary>
    /// Ids currently subscribed on the channel. Each id appears at most once, because every
    /// subscribe first removes any existing entry for that id.
    /// </summary>
    private readonly List<Guid> _subscriberIds = new List<Guid>();
    private readonly object _syncRoot = new object();
    public SystemEventSubscriptionManager(IRtChannelsController rtChannelsController, ClientRealTimeSystemEventsChannel clientRealTimeSystemEventsChannel)
    {
        if (rtChannelsController == null)
        {
            throw new ArgumentNullException("rtChannelsController");
        }
        if (clientRealTimeSystemEventsChannel == null)
        {
            throw new ArgumentNullException("clientRealTimeSystemEventsChannel");
        }
        _rtChannelsController = rtChannelsController;
        _systemEventsChannel = clientRealTimeSystemEventsChannel;
    }
    public void GenerateCoreEventOnServer(CoreEvent coreEvent)
    {
        if (CoreEventExtension.IsSystemEvent(coreEvent))
        {
            lock (_syncRoot)
            {
                _systemEventsChannel.GenerateSystemEventOnServer(coreEvent);
                return;
            }
        }
        ((IRtChannelsProvider)_rtChannelsController).GetRealTimeCameraChannel(coreEvent.ChannelId)?.ExecCommand(new GenerateEventCommand(coreEvent), true);
    }
    public void UnsubscribeSystemEvent(Guid subscriberId)
    {
        lock (_syncRoot)
        {
            UnsubscribeInternal(subscriberId);
        }
    }
    public void SubscribeSystemEvent(Guid subscriberId, Type systemEventType, NewChannelEventEventHandler handler)
    {
        if (systemEventType == null)
        {
            throw new ArgumentNullException("systemEventType");
        }
        if (handler == null)
        {
            throw new ArgumentNullException("handler");
        }
        lock (_syncRoot)
        {
            // Subscribing again with the same id replaces the earlier subscription instead of
            // adding a second one.
            UnsubscribeInternal(subscriberId);
            SubscribeSystemEventInternal(subscriberId, systemEventType, handler);
        }
    }
    public void SubscribeSystemEvent(Guid subscriberId, NewChannelEventEventHandler handler)
    {
        if (handler == null)
        {
            throw new ArgumentNullException("handler");
        }
        lock (_syncRoot)
        {
            UnsubscribeInternal(subscriberId);
            SubscribeAllSystemEventInternal(subscriberId, handler);
        }
    }
    public void UnsubscribeAll()
    {
        lock (_syncRoot)
        {
            foreach (Guid subscriberId in _subscriberIds)
            {
                _systemEventsChannel.UnsubscribeEvents(subscriberId);
            }
            // The list is cleared after the loop, because removing items inside the foreach would
            // invalidate its enumerator.
            _subscriberIds.Clear();
        }
    }
    private void UnsubscribeInternal(Guid subscriberId)
    {
        // Unknown ids are ignored, so the channel is asked to unsubscribe only ids recorded here.
        if (!_subscriberIds.Contains(subscriberId))
        {
            return;
        }
        _systemEventsChannel.UnsubscribeEvents(subscriberId);
        _subscriberIds.Remove(subscriberId);
    }
    private void SubscribeSystemEventInternal(Guid subscriberId, Type systemEventType, NewChannelEventEventHandler handler)
    {
        // The subscriber gets a selective filter holding just systemEventType.GUID, unlike the
        // all-items filter used by SubscribeAllSystemEventInternal.
        _systemEventsChannel.SubscribeEvents(subscriberId, new SystemEventsSubscriber(SelectedItems<Guid>.CreateSelective(systemEventType.GUID), handler));
        _subscriberIds.Add(subscriberId);
    }
    private void SubscribeAllSystemEventInternal(Guid subscriberId, NewChannelEventEventHandler handler)
    {
        _systemEventsChannel.SubscribeEvents(subscriberId, new SystemEventsSubscriber(SelectedItems<Guid>.CreateAll(), handler));
        _subscriberIds.Add(subscriberId);
    }
}
