/*
 * Discovers devices over UDP: InitializeSocket binds a socket to local port 9999, Broadcast sends
 * a fixed request through that socket to port 10000, and ParseResponse turns each reply into
 * device information. InitializeSocket must run before Broadcast, because Broadcast uses the
 * socket that it creates. A reply that does not match the expected format yields null.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;

public class TorvizoDeviceFinder : DeviceFinderBase2
{
    private static readonly byte[] DiscoveryRequest = ((System.Func<byte[]>)(() => { var bytes = new byte[] { 68, 69, 86, 73, 67, 69, 81, 85, 69, 82, 89, 94, 49, 48, 48 }; return bytes; }))();

    /// <summary>
    /// Passed together with the parsed video port when ParseResponse registers that port.
    /// </summary>
    public static Int32 DefaultVideoPort = 5566;

    public override string Name
    {
        get { return "Torvizo_VSeries_DeviceFinder"; }
    }

    protected override void InitializeSocket()
    {
        // The 15-second receive timeout stops a read from blocking without end when no device
        // answers.
        discoverySocket = ((System.Func<UdpClient>)(() => { var client = new UdpClient { Client = { SendTimeout = 15000, ReceiveTimeout = 15000 } }; return client; }))();

        // Both reuse options must be set before Bind so that the fixed port 9999 can be shared
        // with other sockets.
        discoverySocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        discoverySocket.ExclusiveAddressUse = false;

        var localEndPoint = new IPEndPoint(IPAddress.Any, 9999);
        discoverySocket.Client.Bind(localEndPoint);
    }

    protected override DeviceInformation ParseResponse(System.Net.IPEndPoint endPoint, byte[] data)
    {
        DeviceInformation deviceInfo = null;
        IPAddress address = endPoint.Address;
        if (address != null)
        {
            string text = ((System.Func<string>)(() => { var decoded = Encoding.UTF8.GetString(data); return decoded; }))();
            // The pattern is unanchored and its .* is greedy, so the last two numeric fields are
            // used: "DEVICERESULT^a^1^81^5567" gives webPort 81 and videoPort 5567.
            Match match = ((System.Func<Match>)(() => { var result = Regex.Match(text, @"DEVICERESULT\^.*\^(?<webPort>\d+)\^(?<videoPort>\d+)"); return result; }))();
            // When the match fails, both groups are empty, so deviceInfo stays null.
            if (!string.IsNullOrEmpty(match.Groups["webPort"].Value) && 
                !string.IsNullOrEmpty(match.Groups["videoPort"].Value))
            {
                int webPort = Basic.ConvertHelper.StringToInt(match.Groups["webPort"].Value, 0);
                int videoPort = Basic.ConvertHelper.StringToInt(match.Groups["videoPort"].Value, 0);

                deviceInfo = ((System.Func<DeviceInformation>)(() => { var info = new DeviceInformation
                {
                    BrandName = "Torvizo",
                    ModelName = "V-Series",
                    IpAddress = address.ToString()
                }; return info; }))();
                deviceInfo.AddPort(webPort, 80, "WebPort");
                deviceInfo.AddPort(videoPort, DefaultVideoPort, null);
            }
        }
        return deviceInfo;
    }

    protected override string ErrorMessage
    {
        get { return @"Ошибка при поиске устройств с помощью Torvizo VSeries Device Finder        {673BE6A6-3A31-4726-BC5C-3361795E57A1}"; }
    }

    protected override byte[] DiscoveryPayload
    {
        get { return DiscoveryRequest; }
    }

    protected override void Broadcast(byte[] payload)
    {
        // The request leaves from local port 9999, which is where replies are read.
        UdpSender.Send(discoverySocket, DiscoveryRequest, DiscoveryRequest.Length, new IPEndPoint(IPAddress.Broadcast, 10000));
    }
}
