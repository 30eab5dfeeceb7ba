/*
 * Asynchronous Begin/End pair for fetching device capabilities.
 */
using System;
using Gardalor.IpDevices;

public interface ICapabilitiesAsync
{
    IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state);

    DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult);
}
