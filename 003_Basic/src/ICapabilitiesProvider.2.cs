/*
 * Declares the Begin/End asynchronous pattern for fetching device capabilities.
 */
using System;

public interface ICapabilitiesProvider
{
	IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state);
	Gardalor.IpDevices.DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult);
}
