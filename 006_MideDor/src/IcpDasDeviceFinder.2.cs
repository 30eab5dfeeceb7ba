using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;

internal class IcpDasDeviceFinder : UdpDeviceFinderBase
{
    private List<System.Net.IPAddress> _addresses;

    /// <summary>
    /// Fixed probe payload that is sent unchanged to every address.
    /// </summary>
    private static readonly byte[] _requestPacket = new byte[] { 0x49, 0x43, 0x50, 0x44, 0x41, 0x53,
                                                                 0x37, 0x31, 0x38, 0x38, 0x45, 0x2C, 0x30, 0x30, 0x0D };

    private const int ListenPort = 54321;
    private const int DestinationPort = 57188;

    private readonly Regex _nameRegex;

    private readonly string _displayString = "Ошибка при поиске устройства ICP DAS";
    private readonly string _name = "ICPDASCustomFinder";

    public IcpDasDeviceFinder(Regex nameRegex)
    {
        _nameRegex = nameRegex;
    }

    protected override byte[] SearchPayload
    {
        get { return _requestPacket; }
    }

    protected override string ServiceName
    {
        get { return _displayString; }
    }

    public override string GetName()
    {
        return _name;
    }

    protected override void OnSearchStarting()
    {
        _addresses = LocalIpAddresses.GetBroadcastAddresses();

        // Replies are received on the fixed ListenPort, while probes go to DestinationPort. A round waits 15 s for
        // replies at most (as PowertoneDeviceFinder's), so the search loop never blocks for good and its stop ends it.
        udpClient = new System.Net.Sockets.UdpClient(ListenPort) { EnableBroadcast = true, Client = { ReceiveTimeout = 15000 } };
    }

    protected override DeviceInformation ParseResponse(System.Net.IPEndPoint remoteEndPoint,
                                                       byte[] data)
    {
        if (remoteEndPoint.Address == null)
            return null;

        string answer = Encoding.UTF8.GetString(data);
        Match match = _nameRegex.Match(answer);

        // A reply counts as a device only if the model regex matches. All other datagrams on the
        // port are ignored.
        if (String.IsNullOrEmpty(match.Value))
            return null;

        var result = new DeviceInformation
        {
            BrandName = "ICP DAS",
            ModelName = match.Value,
            IpAddress = remoteEndPoint.Address.ToString()
        };

        return result;
    }

    /// <summary>
    /// The packet argument is not used. The fixed probe is sent to each address collected in
    /// OnSearchStarting, which must therefore run first.
    /// </summary>
    protected override void SendPayload(byte[] packet)
    {
        foreach (System.Net.IPAddress ipAddress in _addresses)
        {
            var endPoint = new System.Net.IPEndPoint(ipAddress, DestinationPort);
            udpClient.Send(SearchPayload, SearchPayload.Length, endPoint);
        }
    }
}
