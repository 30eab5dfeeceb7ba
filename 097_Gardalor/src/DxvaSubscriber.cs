using System;

/// <summary>
/// One subscriber of a channel stream at one decoded size, as the DXVA balancer counts it on the CPU or on the GPU
/// (DxvaBalancer, DxvaBalanceEvaluator, CpuResourcesPool).
/// </summary>
public class DxvaSubscriber
{
	public DxvaSubscriber(Guid subscriberId, ChannelSizeKey channelSize)
	{
		SubscriberId = subscriberId;
		ChannelSize = channelSize;
	}

	public Guid SubscriberId { get; }

	public ChannelSizeKey ChannelSize { get; }

	public override string ToString()
	{
		return string.Format("{0}: {1} {2}x{3}", SubscriberId, ChannelSize.Channel, ChannelSize.Size.Width, ChannelSize.Size.Height);
	}
}
