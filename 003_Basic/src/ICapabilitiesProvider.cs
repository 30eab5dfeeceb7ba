/*
 * Fetches device capabilities with the Begin/End async pattern, where EndGetCapabilities takes the
 * IAsyncResult that BeginGetCapabilities returned.
 */
using System;

using Gardalor.IpDevices;


public interface ICapabilitiesProvider
{
  System.IAsyncResult BeginGetCapabilities(System.AsyncCallback callback, object state);
  Gardalor.IpDevices.DeviceCapabilities EndGetCapabilities(System.IAsyncResult asyncResult);
}
