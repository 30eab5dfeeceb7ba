using System;
using Gardalor;

internal interface IFrameEventSink : IService
{
    /// <summary>The assistant the notifications go to.</summary>
    ISmartAssistantClient Notifier { get; set; }

    /// <summary>
    /// Subscribes the assistant's user to the events that recognize the person.
    /// </summary>
    void SubscribeUserNotificationToFace(PersonSubscriptionKey subscriptionKey, Guid faceId);
}
