/*
 * Finds cameras on the local network by UDP broadcast. A socket is bound to local port 3000 when a
 * search starts, and a fixed request is broadcast from it to port 2000. The sender address of each
 * reply becomes a device record with one ONVIF port entry. Only the sender address matters,
 * because the reply bytes are never read. SendPayload uses the socket that OnSearchStarting
 * creates, so the start hook has to run first.
 */
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;

using System.Net;

using Gardalor.Logging;

public class StDeviceFinder : UdpDeviceFinderBase
{
    public const int ServicePort = 8000;
    protected override byte[] SearchPayload
    {
        get
        {
            return DiscoveryRequest;
        }
    }

    public override string GetName()
    {
            return "ST_DeviceFinder";
    }

    /// <summary>
    /// ReuseAddress and ExclusiveAddressUse are set before Bind because they only matter for the
    /// bind itself; together they let port 3000 be shared with other sockets. Sends and receives
    /// time out after 15 seconds.
    /// </summary>
    protected override void OnSearchStarting()
    {
        udpClient = new System.Net.Sockets.UdpClient()
        {
            Client =
            {
                SendTimeout=15000,
                ReceiveTimeout=15000
            }
        };

        udpClient.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket,
                                            System.Net.Sockets.SocketOptionName.ReuseAddress,
                                            true);
        udpClient.ExclusiveAddressUse = false;

        IPEndPoint ep = new IPEndPoint(System.Net.IPAddress.Any, 3000);
        udpClient.Client.Bind(ep);
    }

    /// <summary>
    /// Returns null when the reply carries no sender address; otherwise the record gets port 8000
    /// under the name OnvifPort. The payload c is not inspected.
    /// </summary>
    protected override DeviceInformation ParseResponse(IPEndPoint b, byte[] c)
    {
        DeviceInformation di = null;

        IPAddress ip = b.Address;
        if (ip != null)
        {
            di = new DeviceInformation()
            {
                BrandName = "ST",
                ModelName = "ST-series",
                IpAddress = ip.ToString(),
                SupportsOnvif = true,
            };
            di.AddPort(ServicePort,
                80, //  EPortTypes
                "OnvifPort");

        }

        return di;
    }

    /// <summary>
    /// The request always goes to the broadcast address on port 2000.
    /// </summary>
    protected override void SendPayload(byte[] b)
    {
        udpClient.Send(DiscoveryRequest,
                            DiscoveryRequest.Length,
                            new IPEndPoint(IPAddress.Broadcast, 2000));
        
    }

    private static readonly byte[] DiscoveryRequest = { 0xAA, 0xAA, 0x00, 0x00 };


    protected override string ServiceName
    {
        get
        {
            return "Ошибка при поиске устройств с помощью ST Device Finder        {00CCF8E7-4638-4DFD-85DD-F44238F600AF}";
        }
    }

}
