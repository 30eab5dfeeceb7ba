using System;

/// <summary>
/// A subscriber of a channel's decoded frames: its own id and the id of the channel it is subscribed to.
/// </summary>
public interface IFrameSubscriber
{
	Guid Id { get; }

	Guid ChannelId { get; }
}
