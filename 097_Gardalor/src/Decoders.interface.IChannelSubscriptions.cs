/*
 * A channel's subscriber set: Subscribe returns subscription info, Unsubscribe takes the
 * subscriber's Guid, and Disposed signals its end.
 */
using System;

internal interface IChannelSubscriptions
{
	DecodingSubscriptionInfo Subscribe(DecodingChannel channel);

	void Unsubscribe(Guid subscriberId);

	int SubscriberCount { get; }

	event EventHandler Disposed;
}
