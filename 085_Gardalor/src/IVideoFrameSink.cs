using System;
using Gardalor.RealTimeFrameProviding;

internal interface IVideoFrameSink
{
    DateTime GetTimestamp();
    void ProcessVideoFrame(RawFrameWrapper fr);
}
