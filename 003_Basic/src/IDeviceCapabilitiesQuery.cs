/*
 * Begin/End asynchronous pair; pass Begin's IAsyncResult to EndGetCapabilities.
 */
using System;

public interface IDeviceCapabilitiesQuery
{
    IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state);
    Gardalor.IpDevices.DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult);
}
