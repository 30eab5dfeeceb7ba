using System.Collections.Generic;
using System.Net;

namespace Gardalor.IpDevices.Discovery
{
    /// <summary>
    /// How devices of a registered type are found (DevType_RegInfo.GetDiscoveryKit): pairs of a finder that searches
    /// the network and the verificator that decides whether a device it reports is of this type, with the credentials
    /// tried on the devices found.
    /// </summary>
    public class DiscoveryKit
    {
        private readonly List<KeyValuePair<IDeviceFinder, IDeviceVerificator>> _tools =
            new List<KeyValuePair<IDeviceFinder, IDeviceVerificator>>();

        /// <summary>The default credentials of the devices this kit finds; null when there are none.</summary>
        public NetworkCredential AuthInformation { get; set; }

        /// <summary>The finder/verificator pairs, in the order they were added.</summary>
        public IList<KeyValuePair<IDeviceFinder, IDeviceVerificator>> Tools
        {
            get { return _tools.AsReadOnly(); }
        }

        public void AddTools(IDeviceFinder finder, IDeviceVerificator verificator)
        {
            _tools.Add(new KeyValuePair<IDeviceFinder, IDeviceVerificator>(finder, verificator));
        }
    }
}
