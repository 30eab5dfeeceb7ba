using System;
using Gardalor;

/// <summary>
/// A subscriber of a channel's decoded frames as its client asks for it: its id, what it wants of each frame, its
/// position among the client's subscribers, and its decoding parameters (rate, decoder choice, size and format of
/// the output).
/// </summary>
public class IFrameSubscriber
{
	public IFrameSubscriber(Guid subscriberId, VideoRequiredTypes videoRequiredType, int position)
	{
		SubscriberId = subscriberId;
		VideoRequiredType = videoRequiredType;
		Position = position;
		SubscriberParams = new DecodingSubscriberParams();
	}

	public Guid SubscriberId { get; }

	public VideoRequiredTypes VideoRequiredType { get; }

	public int Position { get; }

	public DecodingSubscriberParams SubscriberParams { get; }
}
