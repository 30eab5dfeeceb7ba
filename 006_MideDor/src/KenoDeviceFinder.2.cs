/*
 * Finds KENO KN-PVN1BR devices on the local network by UDP broadcast. It supplies a fixed probe
 * message, a ten-second timeout and a broadcast UDP client. ParseDeviceInformation decodes a reply
 * as UTF-8, pulls the HTTP and RTSP ports out with TryParseDevicePorts and builds a device entry
 * from them. A reply that does not name the device type IPC-289-1CH in the expected layout yields
 * null.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;

/// <summary>
/// KENO KN_PVN1BR_DeviceFinder
/// </summary>
internal class KenoDeviceFinder : DeviceFinderBase
{
    /// <summary>
    /// Probe message bytes
    /// </summary>
    private static readonly byte[] _probeMessage =
    {
        (byte) 0, (byte) 0, (byte) 1, (byte) 202, (byte) 71, (byte)  0,  (byte)0,  (byte)0, (byte) 60,
                (byte) 77,  (byte)69,  (byte)83,  (byte)83,  (byte)65,  (byte)71,  (byte)69, (byte) 32,  (byte)86,
                (byte) 69,  (byte)82,  (byte)83,  (byte)73,  (byte)79,  (byte)78, (byte) 61, (byte) 34,  (byte)49,
                (byte) 34, (byte) 62, (byte) 10,  (byte)9,  (byte)60,  (byte)72,  (byte)69,  (byte)65,  (byte)68,
                (byte) 69,  (byte)82,  (byte)32,  (byte)84,  (byte)89,  (byte)80,  (byte)69, (byte) 61, (byte) 34,
                    (byte)52, (byte) 49, (byte) 49, (byte) 55, (byte) 34, (byte) 32, (byte) 47, (byte) 62,
                (byte) 10, (byte) 9,  (byte)60,  (byte)68,  (byte)101,  (byte)118,  (byte)105,  (byte)99,  (byte)101,
                (byte) 73,  (byte)68,  (byte)32, (byte)  47,  (byte)62,   (byte)10,   (byte)60,   (byte)47,   (byte)77,
                       (byte)  69,   (byte)  83,   (byte)  83,   (byte)  65,   (byte)  71,   (byte)  69,   (byte)  62,
                   (byte)  10,
    };

    /// <summary>
    /// Ten seconds, used both as the search timeout and as the broadcast client's timeout.
    /// </summary>
    const int _uiDevicesFindTimeoutMsc = 10*1000;


    public override string _sThrdName => "KN_PVN1BR_DeviceFinder";

    protected override byte[] GetProbeMessage => _probeMessage;

    protected override string GetErrorMessage => @"An error occurred while searching for devices with KENO KN_PVN1BR Device Finder";

    protected override int GetTimeoutMs => _uiDevicesFindTimeoutMsc;

    protected override void ConfigureClient()
    {
        _oNetDataCommunicator = UdpClientFactory.CreateUdpBroadcastCommunicator(null,
            _uiDevicesFindTimeoutMsc, false, true, false, false);
    }

    protected override DeviceInformation ParseDeviceInformation(IPEndPoint ipEndPoint, byte[] aResponsePattern)
    {
        // A null reply yields no device rather than an exception.
        if (aResponsePattern == null)
            return null;
        var strResponse = Encoding.UTF8.GetString(aResponsePattern);
        int port_HTTP;
        int port_RTSP;
        var isSuccessful = TryParseDevicePorts(strResponse, "IPC-289-1CH", out port_HTTP, out port_RTSP);
        if (!isSuccessful)
            return null;

        var deviceInfoResult = new DeviceInformation()
        {
            BrandName = "KENO",
            ModelName = "KN-PVN1BR",
            IpAddress = ipEndPoint.Address.ToString(),
        };
        // The ports parsed from the reply are registered with 80 and 554 passed alongside them;
        // only the HTTP port is given a name.
        deviceInfoResult.AddPort(port_HTTP, 80, "WebPort");
        deviceInfoResult.AddPort(port_RTSP, 554, null);
        deviceInfoResult.SupportsOnvif = true;

        return deviceInfoResult;
    }

    internal static bool TryParseDevicePorts(string response, string model, out int httpPort, out int rtspPort)
    {
        // The model string goes into the pattern as is, so it must hold no regex metacharacters.
        // DeviceType, HttpPort and RtspPort must appear in this order, and Singleline lets the
        // lazy gaps span line breaks. For example,
        // "<DeviceType>IPC-289-1CH</DeviceType><HttpPort>8080</HttpPort><RtspPort>554</RtspPort>"
        // gives 8080 and 554.
        string pattern = String.Format(@"<DeviceType>{0}</DeviceType>.*?<HttpPort>(?<httpPort>\d+)</HttpPort>.*?<RtspPort>(?<rtspPort>\d+)</RtspPort>", model);
        Match m = Regex.Match(response, pattern,
                RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        if (m.Success)
        {
            string sHttpPort = m.Groups["httpPort"].Value;
            string sRtspPort = m.Groups["rtspPort"].Value;
            httpPort = Int32.Parse(sHttpPort);
            rtspPort = Int32.Parse(sRtspPort);
            return true;
        }
        // On no match the outputs get 80 and 554 and false is returned, which makes
        // ParseDeviceInformation drop the reply.
        httpPort = 80;
        rtspPort = 554;
        return false;
    }
}
