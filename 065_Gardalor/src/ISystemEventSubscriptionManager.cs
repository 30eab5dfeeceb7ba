using System;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The client's subscriptions to the server's system events by subscriber id, and its events raised on the server
/// (065's SystemEventSubscriptionManager).
/// </summary>
public interface ISystemEventSubscriptionManager
{
    void GenerateCoreEventOnServer(CoreEvent coreEvent);

    void SubscribeSystemEvent(Guid subscriberId, Type systemEventType, NewChannelEventEventHandler handler);

    void SubscribeSystemEvent(Guid subscriberId, NewChannelEventEventHandler handler);

    void UnsubscribeSystemEvent(Guid subscriberId);

    void UnsubscribeAll();
}
