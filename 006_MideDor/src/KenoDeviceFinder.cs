/*
 * Finds KENO KN-PVN1BR cameras by broadcasting a fixed probe on UDP port 10000 and parsing text
 * replies. OnSearchStarting creates a broadcast-enabled client on that port, the base sends
 * SearchPayload to BroadcastPort, and ParseResponse uses TryParsePorts to pick the HTTP and RTSP
 * ports out of a reply that names the expected device type.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;

internal class KenoDeviceFinder : BroadcastDiscoveryFinder
{
    private const int DiscoveryPort = 10000;

    public override string GetName()
    {
        return "KN_PVN1BR_DeviceFinder";
    }

    /// <summary>
    /// Sent byte for byte as the probe; the same array is returned on every search.
    /// </summary>
    private static readonly byte[] ProbeMessage = new byte[]
                                                  {
                                                      0x00, 0x00, 0x01, 0xCA, 0x47, 0x00, 0x00, 0x00, 0x3C, 0x4D, 0x45,
                                                      0x53, 0x53, 0x41, 0x47, 0x45, 0x20, 0x56, 0x45, 0x52, 0x53, 0x49,
                                                      0x4F, 0x4E, 0x3D, 0x22, 0x31, 0x22, 0x3E, 0x0A, 0x09, 0x3C, 0x48,
                                                      0x45, 0x41, 0x44, 0x45, 0x52, 0x20, 0x54, 0x59, 0x50, 0x45, 0x3D,
                                                      0x22, 0x34, 0x31, 0x31, 0x37, 0x22, 0x20, 0x2F, 0x3E, 0x0A, 0x09,
                                                      0x3C, 0x44, 0x65, 0x76, 0x69, 0x63, 0x65, 0x49, 0x44, 0x20, 0x2F,
                                                      0x3E, 0x0A, 0x3C, 0x2F, 0x4D, 0x45, 0x53, 0x53, 0x41, 0x47, 0x45,
                                                      0x3E, 0x0A
                                                  };

    protected override byte[] SearchPayload { get
    {
        return ProbeMessage;
    } }

    protected override string ServiceName { get
    {
        return "An error occurred while searching for devices with KENO KN_PVN1BR Device Finder";
    } }

    protected override void OnSearchStarting()
    {
        udpClient = UdpClientFactory.Create(null, DiscoveryPort, false, true, false, true);
        udpClient.EnableBroadcast = true; // the probe goes to the interfaces' broadcast addresses
    }

    protected override int BroadcastPort { get
    {
        return DiscoveryPort;
    } }

    protected override DeviceInformation ParseResponse(IPEndPoint endPoint, byte[] data)
    {
        if (data == null)
        {
            return null;
        }

        // Only replies naming this device type produce a result; others give null.
        const string deviceType = "IPC-289-1CH";
        var response = Encoding.UTF8.GetString(data);

        int httpPort;
        int rtspPort;
        var foundRecord = TryParsePorts(
            response, deviceType, out httpPort, out rtspPort);

        if (!foundRecord)
        {
            return null;
        }

        var result = new DeviceInformation
                     {
                         BrandName = "KENO",
                         ModelName = "KN-PVN1BR",
                         IpAddress = endPoint.Address.ToString()
                     };
        // The ports come from the reply; when TryParsePorts fails no result is built, so its 80
        // and 554 fallbacks are never used here.
        result.AddPort(httpPort, 80, "WebPort");
        result.AddPort(rtspPort, 554, null);
        result.SupportsOnvif = true;
        return result;
    }

    internal static bool TryParsePorts(string response,
        string deviceType, out int httpPort, out int rtspPort)
    {
        const RegexOptions regexOptions =
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant;

        // deviceType is inserted as-is into the pattern, so its characters act as regex syntax.
        // The lazy gaps under Singleline can span lines, so the tags may sit on different lines
        // but must come in the order DeviceType, HttpPort, RtspPort.
        var pattern = string.Format("<DeviceType>{0}</DeviceType>.*?" +
                                    "<HttpPort>(?<httpPort>\\d+)</HttpPort>.*?" +
                                    "<RtspPort>(?<rtspPort>\\d+)</RtspPort>", deviceType);

        var match = Regex.Match(response, pattern, regexOptions);
        if (match.Success)
        {
            var httpPortString = match.Groups["httpPort"].Value;
            var rtspPortString = match.Groups["rtspPort"].Value;

            // E.g. HttpPort 8080 and RtspPort 8554 give 8080 and 8554; digit runs too large for
            // int make int.Parse throw OverflowException.
            httpPort = int.Parse(httpPortString);
            rtspPort = int.Parse(rtspPortString);
            return true;
        }

        const int defaultHttpPort = 80;
        const int defaultRtspPort = 554;

        // Out parameters must be assigned, so a miss reports 80 and 554 together with false.
        httpPort = defaultHttpPort;
        rtspPort = defaultRtspPort;
        return false;
    }
}
