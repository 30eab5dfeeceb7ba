/*
 * Declares a sink for raw video frames that also reports a frame time.
 */
using System;

internal interface IVideoFrameSink
{
	void ProcessVideoFrame(Gardalor.RealTimeFrameProviding.RawFrameWrapper fr);
	System.DateTime GetFrameTime();
}
