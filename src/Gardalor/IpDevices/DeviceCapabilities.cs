using System.Collections.Generic;

namespace Gardalor.IpDevices
{
    /// <summary>
    /// What a device reports about itself when asked for its capabilities: the names of its streams (profiles,
    /// channels) or its firmware version.
    /// </summary>
    public class DeviceCapabilities
    {
        public DeviceCapabilities(List<string> streamNames)
        {
            StreamNames = streamNames;
        }

        public DeviceCapabilities(string firmwareVersion)
        {
            FirmwareVersion = firmwareVersion;
        }

        public List<string> StreamNames { get; }

        public string FirmwareVersion { get; }
    }
}
