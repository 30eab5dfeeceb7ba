using System;
using CommonTools.DataQueue;
using Gardalor.IpDevices;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// A source of raw frames of one channel (SourceId): each queue attached under a stream type and subscriber id gets
	/// that stream's frames until it is detached.
	/// </summary>
	public interface IRawFramesProvider
	{
		Guid SourceId { get; }

		void AttachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId, IQueueWriter<FrameRef> queue);

		void DetachFrameQueue(ChannelStreamTypes channelStreamType, Guid subscrId);
	}
}
