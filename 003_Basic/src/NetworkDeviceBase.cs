/*
 * Base for network devices that report their capabilities through an asynchronous begin/end pair.
 * It stores the connection parameters and builds credentials only when a login is given; otherwise
 * credentials stays null.
 */
using System;
using System.Net;

using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

public abstract class NetworkDeviceBase : CapabilitiesProvider
{
    public abstract IAsyncResult BeginGetCapabilities(AsyncCallback callback, object state);

    public abstract DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult);

    protected readonly NetworkDeviceSyncLock syncLock = new NetworkDeviceSyncLock();

    protected ConnectionParameters ConnectionParameters;

    protected NetworkCredential credentials;

    protected NetworkDeviceBase(ConnectionParameters connectionParameters)
    {
        ConnectionParameters = connectionParameters;
        // An empty or null login leaves credentials null, and the password is then ignored.
        if (!string.IsNullOrEmpty(connectionParameters.Login))
        {
            credentials = new NetworkCredential(connectionParameters.Login, connectionParameters.Password);
        }
    }
}
