/*
 * Base for providers that feed H.264 data into an H264FrameAssembler, whose FrameReceived callback
 * the constructor wires to OnH264FrameReceived, which stamps each finished frame and pushes it.
 * OpenStream resets the assembler, creates new stream ids and zeroes the tick counts.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public abstract class H264RtspFrameProvider : FrameProviderBase2 {
	protected H264FrameAssembler Dispatcher = new H264FrameAssembler();

	public H264RtspFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams) {
		Dispatcher.FrameReceived = new H264FrameAssembler.FrameReceivedHandler(OnH264FrameReceived);
	}

	protected override bool OpenStream(System.Threading.CancellationToken token) {
		Dispatcher.Reset();

		StreamId = System.Guid.NewGuid();
		startTicks = 0;
		streamId = System.Guid.NewGuid();
		endTicks = 0;
		return true;
	}

	/// <summary>
	/// Обработчик получения кадра H.264 из потока.
	/// </summary>
	protected void OnH264FrameReceived(RawH264Frame frame) {
		FrameProviderBase2.StampFrame(frame);
		base.PushFrame(frame);
	}
}
