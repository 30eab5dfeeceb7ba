using UPNPLib;

/// <summary>
/// Находит устройства поддерживающие платформу UPnP в сети.
/// Ищутся только «корневые» устройства.
/// </summary>
public class UpnpDiscovery : DiscoveryBase
{
    private DeviceAddedHandler deviceAdded;
    private readonly UPnPDeviceFinder deviceFinder;
    /// <summary>
    /// Holds the handle returned by CreateAsyncFind; StartAsyncFind and CancelAsyncFind need the
    /// same value.
    /// </summary>
    private int finder;
    private bool searching;

    const string findTarget = "upnp:rootdevice";

    public UpnpDiscovery()
    {
        deviceFinder = new UPnPDeviceFinder();
    }

    public void StartSearch()
    {
        // The search is limited to root devices, so embedded child devices are not reported
        // separately. The callback wraps OnDeviceAdded rather than the current DeviceAdded value,
        // so a handler assigned after the search starts still receives devices.
        if (searching)
        {
            this.deviceFinder.CancelAsyncFind(this.finder);
            searching = false;
        }
        finder = this.deviceFinder.CreateAsyncFind(findTarget, 0, new UpnpDeviceFinderCallback(new DeviceAddedHandler(OnDeviceAdded)));
        
        this.deviceFinder.StartAsyncFind(finder);
        searching = true;
    }

    public void StopSearch()
    {
        // This cancels the search whose handle was stored by the latest StartSearch call. Starting
        // again cancels the earlier search before its handle is replaced.
        this.deviceFinder.CancelAsyncFind(this.finder);
        searching = false;
    }

    private void OnDeviceAdded(UpnpDeviceEventArgs e)
    {
        // Devices found before any handler is set are silently discarded, not queued.
        if (deviceAdded != null)
        {
            deviceAdded(e);
        }
    }

    public DeviceAddedHandler DeviceAdded
    {
        get { return deviceAdded; }
        set { deviceAdded = value; }
    }
}

#region IUPnPDeviceFinderCallback stuff

internal class UpnpDeviceFinderCallback : UPNPLib.IUPnPDeviceFinderCallback
{
    //  This class pumps notifications to the handler it was given
    private readonly DeviceAddedHandler _deviceAdded;

    /// <summary>
    /// IUPnPDeviceFinderCallback implementation class
    /// </summary>
    /// <param name="deviceAdded">Handler that receives found devices</param>
    public UpnpDeviceFinderCallback(DeviceAddedHandler deviceAdded)
    {
        this._deviceAdded = deviceAdded;
    }

    /// <summary>
    /// This method is automatically called when a device is located.
    /// It then invokes the handler with the device found.
    /// </summary>
    public void DeviceAdded(int lFindData, UPNPLib.UPnPDevice device)
    {
        // Devices whose friendly name is exactly "GalsaVel" are dropped here. The comparison
        // is ordinal and case-sensitive, so any other spelling is still reported.
        if (device.FriendlyName != "GalsaVel")
        {
            this._deviceAdded(new UpnpDeviceInfo(device));
        }

    }

    /// <summary>
    /// This method is automatically called when a device search is completed.
    /// </summary>
    public void SearchComplete(int lFindData)
    {
    }

    public void DeviceRemoved(int lFindData, string bstrUDN)
    {
    }
}
#endregion
