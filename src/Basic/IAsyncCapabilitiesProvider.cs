/*
 * Fetches DeviceCapabilities with the Begin/End asynchronous pattern, in which EndGetCapabilities
 * takes the IAsyncResult that BeginGetCapabilities returns.
 */
using Gardalor.IpDevices;
using System;

namespace Basic
{
    public interface IAsyncCapabilitiesProvider
    {
        IAsyncResult BeginGetCapabilities(AsyncCallback callback, Object state);

        DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult);
    }
}
