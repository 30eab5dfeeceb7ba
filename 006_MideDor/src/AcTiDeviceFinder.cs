/*
 * Discovers ACTi cameras on the local network over UDP. When a search starts, a UDP client is
 * created for port 6005. A fixed probe is then broadcast to that port, and each reply is turned
 * into a DeviceInformation record. Replies that are too short, or whose text lacks the literal
 * "ACTi", yield null instead of a device.
 */
using System;
using System.Text;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Utils;

public class AcTiDeviceFinder : UdpDeviceFinderBase
{
    private static readonly byte[] _probeBytes = new byte[] { 56, 48, 53, 48, 51, 55, 51, 54 };

    public override string GetName()
    {
        return "ACTi_DeviceFinder";
    }

    protected override void OnSearchStarting()
    {
        // The client is created for port 6005, the same port that SendPayload broadcasts the probe
        // to.
        this.udpClient = UdpClientFactory.Create(null, 6005, false, true, false, true);
    }

    protected override DeviceInformation ParseResponse(IPEndPoint endPoint, byte[] data)
    {
        IPAddress address = endPoint.Address;
        // Short replies are dropped before any decoding; for example, a 100-byte reply returns
        // null here.
        if (data.Length < 184)
        {
            return null;
        }
        String text = Encoding.UTF8.GetString(data);
        // A plain substring match: any reply containing "ACTi" anywhere in its UTF-8 text is
        // accepted.
        String value = Regex.Match(text, "ACTi").Value;
        if (string.IsNullOrEmpty(value))
        {
            return null;
        }
        DeviceInformation result = new DeviceInformation
        {
            BrandName = "ACTi",
            ModelName = "ACTi Camera",
            IpAddress = address.ToString(),
            SupportsOnvif = true
        };
        return result;
    }

    protected override byte[] SearchPayload { get
    {
        return _probeBytes;
    } }

    protected override String ServiceName { get
    {
        return "Ошибка при поиске устройств с помощью ACTi Device Finder        {D7BED49E-4A53-4CE3-8764-0AA17FA1463A}";
    } }

    protected override void SendPayload(byte[] payload)
    {
        // Sends the static probe to the IPv4 limited broadcast address on port 6005.
        udpClient.Send(_probeBytes, _probeBytes.Length, new IPEndPoint(IPAddress.Broadcast, 6005));
    }
}
