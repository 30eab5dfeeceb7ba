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
}
