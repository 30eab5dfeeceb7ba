/*
 * Immutable result of a subscription, carrying the subscriber id and buffer count taken from the
 * newly created subscriber.
 */
using System;

internal class DecodingSubscriptionInfo
{
	private readonly Guid _subscriberId;
	private readonly int _bufferCount;

	public Guid SubscriberId {
		get {
			return _subscriberId;
		}
	}

	public int BufferCount {
		get {
			return _bufferCount;
		}
	}

	public DecodingSubscriptionInfo(Guid subscriberId, int bufferCount)
	{
		_subscriberId = subscriberId;
		_bufferCount = bufferCount;
	}
}
