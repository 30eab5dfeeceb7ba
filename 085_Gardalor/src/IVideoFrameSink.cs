/*
 * Receives raw video frames while exposing a DownloadedState and a current timestamp.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Archiving.ExternalSync;

internal interface IVideoFrameSink
{
    DownloadedState State { get; }
    DateTime GetTimestamp();
    void ProcessVideoFrame(RawFrameWrapper fr);
}
