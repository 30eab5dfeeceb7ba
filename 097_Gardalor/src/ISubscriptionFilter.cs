/*
 * Decides whether a subscriber with given subscription info should be subscribed.
 */
using System;

using Gardalor;

internal interface ISubscriptionFilter
{
    bool ShouldSubscribe(Guid subscriberId, DecodingSubscriptionInfo subscriptionInfo);
}
