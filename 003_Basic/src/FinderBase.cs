/*
 * Base for device finders: subclasses implement start, stop and a name, and report results through
 * RaiseDeviceFound. That method stamps the finder's name and concrete runtime type onto the
 * DeviceInformation before raising DeviceFound, and silently drops null results.
 */
using Gardalor.IpDevices.Discovery;
using System;

public abstract class FinderBase : IDeviceFinder
{
    public event EventHandler<DeviceFoundArgs> DeviceFound;

    public abstract void StartSearch();

    public abstract void StopSearch();

    public abstract string GetName();

    protected void RaiseDeviceFound(DeviceInformation deviceInfo)
    {
        if (deviceInfo == null)
            return;

        deviceInfo.FinderName = GetName();
        deviceInfo.FinderType = GetType();

        DeviceFound?.Invoke(this, new DeviceFoundArgs(deviceInfo));
    }

    /// <summary>RaiseDeviceFound under the name the finders on "DeviceFinderBase" (this class, by per-file alias) call.</summary>
    protected void OnDeviceFound(DeviceInformation deviceInfo) { RaiseDeviceFound(deviceInfo); }
}
