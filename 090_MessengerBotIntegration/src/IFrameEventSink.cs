using System;
using Gardalor;

internal interface IFrameEventSink : IService
{
    /// <summary>
    /// Receives a frame event for a person subscription on a channel.
    /// </summary>
    void HandleEvent(PersonSubscriptionKey subscriptionKey, Guid channelId);
}
