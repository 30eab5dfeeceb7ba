using System;
using System.Collections.Generic;
using System.Net;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Sound;
using Basic.Protocols.RtspRtp.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using WebClient = Basic.Protocols.Http.HttpClient;

/// <summary>
/// Reports the camera's stream ids as its capabilities. The request runs on a delegate so it can
/// follow the Begin/End async pattern.
/// </summary>
public class DeviceCapabilitiesProvider : CapabilitiesProviderBase
{
    private readonly StreamIdsDelegate _getStreamIdsFunc;

    public DeviceCapabilitiesProvider(ConnectionParameters connectionParameters)
        : base(connectionParameters)
    {
        _getStreamIdsFunc = UniviewApiClient.GetStreamIds;
    }

    /// <summary>
    /// Asynchronously requests device capabilities.
    /// See <see cref="EndGetDeviceCapabilities"/> to get results.
    /// </summary>
    public override IAsyncResult BeginGetCapabilities(AsyncCallback callback, object asyncState)
    {
        // Delegate BeginInvoke runs GetStreamIds on a thread-pool thread.
        return _getStreamIdsFunc.BeginInvoke(ConnectionParameters, callback, asyncState);
    }

    /// <summary>
    /// Blocking wait for device capabilities available.
    /// Must be invoked only once for each call to BeginGetDeviceCapabilities.
    /// </summary>
    public override DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult)
    {
        // EndInvoke blocks until the call finishes and rethrows any exception it raised.
        List<string> streams = _getStreamIdsFunc.EndInvoke(asyncResult);
        return new DeviceCapabilities(streams);
    }

    private delegate List<string> StreamIdsDelegate(ConnectionParameters connParameters);
}
