/*
 * Contract that consumes raw video frames and reports the latest frame time.
 */
using System;
using Gardalor.RealTimeFrameProviding;

interface IVideoFrameHandler
{
	DateTime GetLastFrameTime();
	void ProcessVideoFrame(RawFrameWrapper fr);
}
