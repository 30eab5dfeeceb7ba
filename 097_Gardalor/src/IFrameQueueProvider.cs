/*
 * Disposable source of FrameQueue instances looked up by integer index.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using Gardalor.DecodingSystem;
using Gardalor.Config;
using Gardalor.IpDevices;

internal interface IFrameQueueProvider : IDisposable
{
    FrameQueue GetFrameQueue(int index);
}
