/*
 * Finds the frame descriptor for a request and removes subscriptions by subscriber id.
 */
using System;

internal interface ISubscriptionRegistry
{
    IFrameDescriptor FindSubscription(IFrameRequest request);
    void RemoveSubscription(Guid subscriberId);
}
