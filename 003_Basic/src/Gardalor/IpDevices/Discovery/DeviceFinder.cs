using System;

namespace Gardalor.IpDevices.Discovery
{
    /// <summary>A way of finding devices on the network (UPnP, Bonjour, a UDP broadcast, ...).</summary>
    public interface IDeviceFinder
    {
        /// <summary>Raised for every device the search reports.</summary>
        event EventHandler<DeviceFoundArgs> DeviceFound;

        void StartSearch();

        void StopSearch();
    }

    /// <summary>The device a finder reported.</summary>
    public class DeviceFoundArgs : EventArgs
    {
        public DeviceFoundArgs(DeviceInformation deviceInformation)
        {
            DeviceInformation = deviceInformation;
        }

        public DeviceInformation DeviceInformation { get; private set; }
    }

    /// <summary>Base of the finders: each reports what it finds through <see cref="OnDeviceFound"/>.</summary>
    public abstract class DeviceFinderBase : IDeviceFinder
    {
        public event EventHandler<DeviceFoundArgs> DeviceFound;

        public abstract string GetName();

        public abstract void StartSearch();

        public abstract void StopSearch();

        /// <summary>Stamps the device with this finder and raises <see cref="DeviceFound"/>; null is dropped.</summary>
        protected void OnDeviceFound(DeviceInformation deviceInformation)
        {
            if (deviceInformation == null)
                return;
            deviceInformation.FinderName = GetName();
            deviceInformation.FinderType = GetType();
            DeviceFound?.Invoke(this, new DeviceFoundArgs(deviceInformation));
        }
    }
}
