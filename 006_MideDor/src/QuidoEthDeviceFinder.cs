/*
 * Finds the I/O modules on the local network by broadcasting a fixed four-byte request over UDP
 * and accepting replies whose first four bytes match a fixed signature, reporting each one as a
 * device at the sender's IP address.
 */
using System.Net;
using System.Net.Sockets;
using Gardalor.IpDevices.Discovery;
using Gardalor;

internal class QuidoEthDeviceFinder : UdpDeviceFinderBase
{
    private static readonly byte[] RequestPayload = new byte[4] { 0, 1, 0, 246 };

    private static readonly byte[] ResponseSignature = new byte[4] { 0, 0, 0, 247 };

    private const int DiscoveryPort = 30718;

    public override string GetName()
    {
        return "Quido_ETH_DeviceFinder";
    }

    protected override void OnSearchStarting()
    {
        // Port 0 binds a local port chosen by the OS, broadcast must be enabled for sends to
        // IPAddress.Broadcast, and receives time out after 15 seconds.
        udpClient = new UdpClient(0) { EnableBroadcast = true, Client = { ReceiveTimeout = 15000 } };
    }

    protected override void SendPayload(byte[] buff)
    {
        udpClient.Send(buff, buff.Length, new IPEndPoint(IPAddress.Broadcast, DiscoveryPort));
    }

    protected override DeviceInformation ParseResponse(IPEndPoint endPoint, byte[] buff)
    {
        // Only the first four bytes are compared and the rest of the reply is ignored; any other
        // reply gives null.
        if (ByteSearch.RangeEquals(ResponseSignature, 0, ResponseSignature.Length, buff, 0, ResponseSignature.Length))
        {
            DeviceInformation deviceInformation = new DeviceInformation();
            deviceInformation.IpAddress = endPoint.Address.ToString();
            deviceInformation.BrandName = "Quido";
            deviceInformation.ModelName = "ETH";
            return deviceInformation;
        }
        return null;
    }

    protected override byte[] SearchPayload
    {
        get { return RequestPayload; }
    }

    protected override string ServiceName
    {
        get { return "Ошибка при поиске Quido ETH {31888EDD-A4FA-4849-A5A5-CB2D5D76F648}"; }
    }
}
