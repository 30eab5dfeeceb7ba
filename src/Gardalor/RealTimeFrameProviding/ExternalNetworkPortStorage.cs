using System.Collections.Generic;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// The ports a channel keeps for its device's services, keyed by each service's default port. A port the channel
    /// keeps no value for is at its default: the drivers read the keys of every service they may use (the RTSP base
    /// reads 554 and 80 in one connection attempt), whichever ports the device type registers.
    /// </summary>
    public class ExternalNetworkPortStorage : Dictionary<int, ExternalNetworkPortInfo>
    {
        public ExternalNetworkPortStorage(IDictionary<int, ExternalNetworkPortInfo> ports)
        {
            if (ports != null)
                foreach (var port in ports)
                    Add(port.Key, port.Value);
        }

        public new ExternalNetworkPortInfo this[int defaultPort]
        {
            get
            {
                ExternalNetworkPortInfo port;
                return TryGetValue(defaultPort, out port) ? port : new ExternalNetworkPortInfo(defaultPort, false);
            }
            set { base[defaultPort] = value; }
        }
    }
}
