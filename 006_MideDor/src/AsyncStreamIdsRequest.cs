/*
 * Adapts the synchronous StreamInfoProvider.GetStreamIds lookup to the Begin/End async pattern of
 * CapabilitiesProviderBase and wraps the returned ids as DeviceCapabilities.
 */
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;


public class AsyncStreamIdsRequest : CapabilitiesProviderBase
{
    private readonly GetStreamIdsDelegate _getStreamIdsDelegate;

    public AsyncStreamIdsRequest(ConnectionParameters connectionParameters)
        : base(connectionParameters)
    {
        _getStreamIdsDelegate = StreamInfoProvider.GetStreamIds;
    }

    public override IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state)
    {
        // Delegate BeginInvoke runs the lookup on a thread-pool thread; EndInvoke rethrows any
        // exception the lookup raised.
        return _getStreamIdsDelegate.BeginInvoke(ConnectionParameters, callback, state);
    }

    public override DeviceCapabilities EndGetCapabilities(IAsyncResult ar)
    {
        List<string> channelIds = _getStreamIdsDelegate.EndInvoke(ar);
        return new DeviceCapabilities(channelIds);
    }

    private delegate List<string> GetStreamIdsDelegate(ConnectionParameters connParameters);
}
