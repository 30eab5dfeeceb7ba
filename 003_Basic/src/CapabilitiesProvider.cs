using System;
using Gardalor.IpDevices;

/// <summary>
/// Интерфейс для получения информации о возможностях устройства
/// </summary>
public interface CapabilitiesProvider
{
	/// <summary>
	/// Pass the IAsyncResult from BeginGetCapabilities to EndGetCapabilities to get the result.
	/// </summary>
	IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state);

	DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult);
}
