using System.Collections.Generic;

namespace Gardalor.IpDevices.Discovery
{
    /// <summary>What discovery learned of a device on the network.</summary>
    public class DeviceInformation
    {
        public string IpAddress { get; set; }

        public string BrandName { get; set; }

        public string ModelName { get; set; }

        /// <summary>Name of the finder that reported the device.</summary>
        public string FinderName { get; set; }

        /// <summary>Type of the finder that reported the device.</summary>
        public System.Type FinderType { get; set; }

        /// <summary>Further values the device announced (friendly name, description, ...), by name.</summary>
        public Dictionary<string, string> AdditionalParameters { get; set; } = new Dictionary<string, string>();

        /// <summary>Whether the device answered over ONVIF (the ONVIF finder's devices).</summary>
        public bool SupportsOnvif { get; set; }

        /// <summary>The ports the finder learnt, by name ("OnvifPort", "WebPort"; an unnamed one under "").</summary>
        public Dictionary<string, DiscoveryPort> Ports { get; } = new Dictionary<string, DiscoveryPort>();

        public void AddPort(int port, int defaultPort, string name)
        {
            Ports[name ?? string.Empty] = new DiscoveryPort { Value = port, DefaultValue = defaultPort };
        }
    }

    /// <summary>A port a finder learnt and the port the device type takes when it is not given.</summary>
    public class DiscoveryPort
    {
        public int Value { get; set; }

        public int DefaultValue { get; set; }
    }

    /// <summary>A verificator's verdict on a found device.</summary>
    public enum VerificationType
    {
        /// <summary>The verificator has nothing to say about the device.</summary>
        Skip,
        Allowed,
        Denied,
    }

    /// <summary>Decides whether a found device is one a device type supports.</summary>
    public interface IDeviceVerificator
    {
        VerificationType IdentifyDevice(DeviceInformation deviceInformation);
    }
}
