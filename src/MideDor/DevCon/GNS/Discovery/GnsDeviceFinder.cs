using System.Net;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;

namespace MideDor.DevCon.GNS.Discovery
{
    /// <summary>
    /// The GNS C series' finder (GnsPlugin's C1201L and C3203LE kits), as its B-series sister GnsBSeriesDeviceFinder
    /// listens: a reply naming a GNS C model is reported with its whole text kept under the key the C-series kits'
    /// verificators read ("GnsDiscoveryResponseKey"), whose model regex and priority decide which model claims it.
    /// </summary>
    internal class GnsDeviceFinder : UdpDeviceDiscovery
    {
        public const string ResponseKey = "GnsDiscoveryResponseKey";

        public override string GetName()
        {
            return "Gns C-Series DeviceFinder";
        }

        protected override string DeviceBrand
        {
            get { return "GNS"; }
        }

        protected override Regex ResponsePattern
        {
            get { return new Regex("GNS\\s*\\W*\\s*C\\d+\\w*", RegexOptions.IgnoreCase); }
        }

        protected override string ServiceName
        {
            get { return "Ошибка при поиске GNS C-серии"; }
        }

        protected override DeviceInformation ParseResponse(IPEndPoint endPoint, byte[] responsePacket)
        {
            var deviceInformation = base.ParseResponse(endPoint, responsePacket);
            if (deviceInformation != null)
                deviceInformation.AdditionalParameters[ResponseKey] = System.Text.Encoding.ASCII.GetString(responsePacket);
            return deviceInformation;
        }
    }
}
