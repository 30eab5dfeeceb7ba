using System;
using System.Runtime.InteropServices;

using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public abstract class H264RtspFrameProvider : FrameProviderBase2 {
	protected FrameDispatcher6 Dispatcher = new FrameDispatcher6();

	public H264RtspFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {
		// Frames completed by the dispatcher go to statistics first, then to subscribers.
		Dispatcher.FrameReceived = new FrameDispatcher6.FrameReceivedHandler(OnH264FrameReceived);
	}

	/// <summary>
	/// Each connect starts a new stream. Leftover partial data is dropped and indexes restart from
	/// zero under new ids.
	/// </summary>
	protected override bool Connect() {
		Dispatcher.Reset();

		StreamId = System.Guid.NewGuid();
		FrameIndex = 0;
		ChannelId = System.Guid.NewGuid();
		ChannelSequence = 0;
		return true;
	}

	/// <summary>
	/// Обработчик получения кадра H.264 из потока.
	/// </summary>
	protected void OnH264FrameReceived(RawH264Frame frame) {
		FrameProviderBase2.UpdateStatistics(frame);
		base.PublishVideoFrame(frame);
	}
}
