using System;
using System.Net;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Base of the 006 drivers' capability providers (a camera service's CapabilitiesSource): built on a camera's connection
/// parameters, with its login as the request credential (none for an empty login); each provider asks the camera in
/// its own way. The first commit's NetworkDeviceBase does the same work but is out (obfuscated member type).
/// </summary>
public abstract class CapabilitiesProviderBase : CapabilitiesProvider
{
    protected readonly ConnectionParameters ConnectionParameters;

    protected readonly NetworkCredential UserCredential;

    protected CapabilitiesProviderBase(ConnectionParameters connectionParameters)
    {
        ConnectionParameters = connectionParameters;
        if (!string.IsNullOrEmpty(connectionParameters.Login))
            UserCredential = new NetworkCredential(connectionParameters.Login, connectionParameters.Password);
    }

    public abstract IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state);

    public abstract DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult);
}
