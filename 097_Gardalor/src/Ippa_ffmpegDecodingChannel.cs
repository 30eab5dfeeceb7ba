/*
 * Declares a subscription check on a Guid and subscription info, a handler signature reporting a
 * subscriber Guid with its stream type, and a decoder capability query on size, hardware
 * acceleration, interlacing and thread safety.
 */
using Gardalor.PlatformInvoke.FFmpeg;
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.Diagnostics;
using Gardalor.IpDevices;
using Gardalor.Log;
using Gardalor.Concurrency.Local;
using Gardalor.Proxies.PlatformInvoke.FFmpeg;
using Gardalor.ServicePlatformInvoke.IppScale;
using Gardalor.RealTimeFrameProviding;

internal interface ISubscriptionValidator
{
    bool CanSubscribe(Guid id, ISubscriptionInfo queue);
}

public delegate void SubscriberChangedHandler(ChannelStreamTypes channelStreamType, Guid subscriberId);

public interface IDecoderCapabilities
{
    bool IsSizeSupported(FrameSize requiredSize);
    bool IsHardwareAccelerated();
    bool SupportsInterlaced();
    bool IsThreadSafe();
}
