/*
 * Declares consuming raw video frames and reporting a frame timestamp.
 */
using System;
using Gardalor.RealTimeFrameProviding;

internal interface IVideoFrameConsumer
{
	DateTime GetFrameTimestamp();

	void ProcessVideoFrame(RawFrameWrapper fr);
}
