using System;
using Gardalor;

/// <summary>
/// A subscriber of a channel's decoded frames as its client asks for it: its id, what it wants of each frame, and its
/// decoding parameters (how many decoded frames it may hold at once, rate, decoder choice, size and format of the
/// output).
/// </summary>
public class IFrameSubscriber
{
	public IFrameSubscriber(Guid subscriberId, VideoRequiredTypes videoRequiredType, int maxConcurrentUsedDecodedFrame)
	{
		SubscriberId = subscriberId;
		VideoRequiredType = videoRequiredType;
		SubscriberParams = new DecodingSubscriberParams { MaxConcurrentUsedDecodedFrame = maxConcurrentUsedDecodedFrame, VideoRequiredType = videoRequiredType };
	}

	public Guid SubscriberId { get; }

	public VideoRequiredTypes VideoRequiredType { get; }

	public DecodingSubscriberParams SubscriberParams { get; }

	// The decoding engine reads the subscriber's id and parameters under these names.
	public Guid Id => SubscriberId;

	public Guid ConsumerId => SubscriberId;

	public Guid ProviderId => SubscriberId;

	public Guid ChannelId => SubscriberId;

	public DecodingSubscriberParams DecodingSubscriberParams => SubscriberParams;

	public DecodingSubscriberParams VideoRenderParams => SubscriberParams;

	public DecodingSubscriberParams DecodingSettings => SubscriberParams;
}
