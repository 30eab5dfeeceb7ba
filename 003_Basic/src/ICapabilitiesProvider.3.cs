/*
 * Fetches device capabilities through the Begin/End asynchronous call pattern.
 */
using System;
using Gardalor.IpDevices;

public interface ICapabilitiesProvider
{
    IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state);
    DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult);
}
