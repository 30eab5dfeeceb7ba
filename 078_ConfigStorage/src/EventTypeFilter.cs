using System;

/// <summary>
/// The event types the HTTP API's command "getallregisteredevents" lists (EventDescriptionsProcessor): those the API
/// gives, marked EventIsUsedInHttpApi, as the command's other version lists the types visible in the HTTP API.
/// </summary>
public static class EventTypeFilter
{
    public static bool IsAllowed(Type eventType)
    {
        return eventType != null && HttpEventDataExtractor.IsUsedInHttpApi(eventType);
    }
}
