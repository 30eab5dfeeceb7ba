using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.IpDevices.Registration;

namespace Gardalor.IpDevices
{
    /// <summary>
    /// The device types the camera plug-ins registered with this program's plug-in host, as the monitoring's channel
    /// states read them: by device type id, and the type ids of each brand.
    /// </summary>
    public static class DeviceTypes
    {
        public static Dictionary<Guid, DevType_RegInfo> SupportedDeviceTypes
        {
            get { return PluginFactory.GetDeviceRegistry().DevTypes; }
        }

        public static Dictionary<string, List<Guid>> TypesByBrand
        {
            get
            {
                return SupportedDeviceTypes.Values.GroupBy(t => t.DevTypeBrandName ?? string.Empty)
                                           .ToDictionary(g => g.Key, g => g.Select(t => t.DeviceTypeGuid).ToList());
            }
        }
    }

    /// <summary>What a device type can do, as the monitoring tells a video server from a recorder.</summary>
    [Flags]
    public enum DeviceCapability : long
    {
        /// <summary>A recorder (one device, several channels); no registered type sets this bit, so it takes its own.</summary>
        MultiChannelServer = 1L << 35,
    }
}
