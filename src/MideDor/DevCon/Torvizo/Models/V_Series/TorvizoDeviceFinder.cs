/*
 * Finds V-Series devices by UDP broadcast. OnSearchStarting creates and binds the udpClient,
 * SendPayload broadcasts the fixed discovery request through it, and ParseResponse turns each
 * reply into a DeviceInformation with the sender's address and two ports. OnSearchStarting must
 * therefore run before SendPayload. DevicePort is also read by TorvizoStreamBase as the default
 * port for the stream connection.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;

namespace MideDor.DevCon.Torvizo.Models.V_Series
{
    public class TorvizoDeviceFinder : UdpDeviceFinderBase
    {
        /// <summary>
        /// Used both as the fallback port for the stream connection and as the key into the
        /// external port storage, so changing it affects both.
        /// </summary>
        public static int DevicePort = 5566;
        private static readonly byte[] _discoveryRequest = new byte[] { 68, 69, 86, 73, 67, 69, 81, 85, 69, 82, 89, 94, 49, 48, 48 };

        public TorvizoDeviceFinder()
        {
        }

        public override string GetName()
        {
            return "Torvizo_VSeries_DeviceFinder";
        }

        protected override void OnSearchStarting()
        {
            this.udpClient = new UdpClient { Client = { SendTimeout = 15000, ReceiveTimeout = 15000 } };
            // Address reuse is turned on before Bind, so more than one socket can bind local port
            // 9999 at once.
            this.udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            this.udpClient.ExclusiveAddressUse = false;
            var anyIp = new IPEndPoint(IPAddress.Any, 9999);
            this.udpClient.Client.Bind(anyIp);
        }

        protected override DeviceInformation ParseResponse(IPEndPoint endPoint, byte[] data)
        {
            DeviceInformation di = null;
            var ip = endPoint.Address;
            if (ip != null)
            {
                var s = Encoding.UTF8.GetString(data);
                // The greedy .* leaves the last two numeric fields to the named groups, so
                // "DEVICERESULT^x^81^5566" gives webPort 81 and videoPort 5566; a reply that does
                // not match leaves di null.
                var m = Regex.Match(s, @"DEVICERESULT\^.*\^(?<webPort>\d+)\^(?<videoPort>\d+)");
                if (!String.IsNullOrEmpty(m.Groups["webPort"].Value) && !String.IsNullOrEmpty(m.Groups["videoPort"].Value))
                {
                    // The helper is given 0 as its fallback value.
                    var webPort = global::Basic.ConvertHelper.StringToInt(m.Groups["webPort"].Value, 0);
                    var videoPort = global::Basic.ConvertHelper.StringToInt(m.Groups["videoPort"].Value, 0);
                    di = new DeviceInformation { BrandName = "Torvizo", ModelName = "V-Series", IpAddress = ip.ToString() };
                    di.AddPort(webPort, 80, "WebPort");
                    // The video port is paired with DevicePort, which is the same key
                    // TorvizoStreamBase uses to look up an externally set port.
                    di.AddPort(videoPort, DevicePort, null);
                }
            }
            return di;
        }

        protected override byte[] SearchPayload
        {
            get { return _discoveryRequest; }
        }

        protected override string ServiceName
        {
            get { return "Ошибка при поиске устройств с помощью Torvizo VSeries Device Finder        {673BE6A6-3A31-4726-BC5C-3361795E57A1}"; }
        }

        protected override void SendPayload(byte[] request)
        {
            // The reply socket stays bound to port 9999, while the request goes out to port 10000
            // on the broadcast address.
            this.udpClient.Send(_discoveryRequest, _discoveryRequest.Length, new IPEndPoint(IPAddress.Broadcast, 10000));
        }
    }
}
