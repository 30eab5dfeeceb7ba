using System.Reflection;
using Gardalor.RealTimeFrameProviding;

partial class OnvifEventListener
{
    /// <summary>
    /// An event goes to the ONVIF subscribers when its type is marked EventIsUsedInOnvif; its topics are that
    /// mark's, read once per event type (only the distribution thread calls this).
    /// </summary>
    private bool IsEventCompatibleWithOnvifServer(RawEvent rawEvent, out string[] eventUri)
    {
        var eventType = rawEvent.GetType();
        if (!_eventUriCache.TryGetValue(eventType, out eventUri))
        {
            eventUri = eventType.GetCustomAttribute<EventIsUsedInOnvifAttribute>()?.Topics;
            _eventUriCache[eventType] = eventUri;
        }

        return eventUri != null;
    }
}
