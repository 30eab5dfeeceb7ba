/*
 * Gives a stream channel for subscription parameters and unsubscribes subscribers by id.
 */
using System;

internal interface IStreamChannel
{
    StreamChannel GetChannel(SubscriptionParameters subscriptionParameters);
    void Unsubscribe(Guid subscriberId);
}
