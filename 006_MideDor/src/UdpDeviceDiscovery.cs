/*
 * Base for multicast device discovery: subclasses supply the response regex and the brand, and
 * this class opens a UDP client on port 30003, joins the configured multicast group, and turns
 * each matching ASCII response into a DeviceInformation.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;

public abstract class UdpDeviceDiscovery : UdpDeviceFinderBase
{
    const int deviceInformationPort = 30003;
    const string multicastAddress = "234.5.6.7";

    protected abstract Regex ResponsePattern
    {
        get;
    }

    protected abstract string DeviceBrand
    {
        get;
    }

    protected override void OnSearchStarting()
    {
        udpClient = UdpClientFactory.Create(String.Empty, deviceInformationPort, false, true, false, true);
        udpClient.JoinMulticastGroup(IPAddress.Parse(multicastAddress));
    }

    protected override DeviceInformation ParseResponse(IPEndPoint endPoint, byte[] responsePacket)
    {
        string stringifiedPacket = Encoding.ASCII.GetString(responsePacket);

        // The matched text itself becomes ModelName, so the pattern should match just the model; a
        // packet that does not match yields null.
        var m = ResponsePattern.Match(stringifiedPacket);
        if (m.Success)
        {
            var deviceInf = new DeviceInformation()
                                {
                                    IpAddress = endPoint.Address.ToString(),
                                    BrandName = DeviceBrand,
                                    ModelName = m.Value
                                };
            return deviceInf;
        }

        return null;
    }

    /// <summary>
    /// With no search payload and an empty SendPayload, this class transmits nothing itself and
    /// only receives.
    /// </summary>
    protected override byte[] SearchPayload { get
    {
         return null;
    } }

    protected override void SendPayload(byte[] discPacket)
    {

    }
}
