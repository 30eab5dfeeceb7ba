/*
 * Looks up channel state by subscription parameters and unregisters subscribers by Guid.
 */
using System;

internal interface IChannelRegistry
{
    ChannelState GetChannelState(SubscriptionParameters subscriptionParameters);
    void Unregister(Guid subscriberId);
}
