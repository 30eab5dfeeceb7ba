/*
 * Finds devices by broadcasting a fixed UDP datagram on port 5513 and turning each reply into
 * device information. ConfigureSocket must run before the probe is sent, because the send uses the
 * socket it creates and binds. Replies are handed to OnParseResponse, which keeps only those long
 * enough to hold the name field and whose name is not empty.
 */
using System;
using Gardalor.Config;
using Gardalor.IpDevices.Discovery;
using System.Text;
using System.Net;
using System.Net.Sockets;

public class PowertoneDeviceFinder : DeviceFinderBase
{
    private static readonly byte[] _datagram = new byte[] { 0x4e, 0x44, 0x54, 0x31, 0x90, 0x2b, 0x34, 0xab, 0x9a, 0xda, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01 };

    [System.Runtime.CompilerServices.SpecialNameAttribute]
    public override string GetFinderName()
    {
        return "Powertone_PWTSeries_DeviceFinder";
    }

    protected override void ConfigureSocket()
    {
        // Both sending and receiving time out after 15000 ms.
        udpClient = new UdpClient { Client = { SendTimeout = 15000, ReceiveTimeout = 15000 } };
        // Reuse has to be set before Bind to take effect; it lets this socket share port 5513 with
        // other sockets.
        udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        udpClient.ExclusiveAddressUse = false;

        IPEndPoint localEp = new IPEndPoint(IPAddress.Any, 5513);
        udpClient.Client.Bind(localEp);
    }

    protected override DeviceInformation OnParseResponse(IPEndPoint remote, byte[] responce)
    {
        DeviceInformation result = null;

        // The name field covers bytes 164 to 187, so a reply shorter than 188 bytes yields null.
        if (responce.Length < 164 + 24)
        {
            return result;
        }

        IPAddress ipAddress = remote.Address;
        var bytes = new Byte[220];
        // The 24 copied bytes go to the front of a zeroed 220-byte buffer, and the rest decodes to
        // NUL characters that the trim strips. For example, "AB-12" followed by 19 zero bytes
        // becomes "AB-12". A field made only of NUL or backslash characters trims to empty, and
        // null is returned.
        Buffer.BlockCopy(responce, 164, bytes, 0, 24);
        // Trimming removes only padding, so '0' digits at either end of the model name are kept.
        string serialNumber = System.Text.Encoding.UTF8.GetString(bytes).Trim(new char[] { '\\', '\0' });

        if (ipAddress != null && !string.IsNullOrEmpty(serialNumber))
        {
            // The text read from the reply's name field is stored as the model name.
            result = new DeviceInformation
            {
                BrandName = "Powertone",
                ModelName = serialNumber,
                IpAddress = ipAddress.ToString(),
            };
        }

        return result;
    }

    protected override void SendDiscoveryProbe(byte[] req)
    {
        // Sent from the socket bound to 5513, to the broadcast address on that same port.
        UdpDatagramSender.Send(udpClient, _datagram, _datagram.Length, new IPEndPoint(IPAddress.Broadcast, 5513));
    }

    [System.Runtime.CompilerServices.SpecialNameAttribute]
    protected override byte[] GetProbePayload()
    {
        return _datagram;
    }

    [System.Runtime.CompilerServices.SpecialNameAttribute]
    protected override string GetSearchErrorMessage()
    {
        return "Ошибка при поиске устройств с помощью Powertone Device Finder     E6B437C8-4CF6-42E3-8FDD-75D59E9FC43A";
    }
}
