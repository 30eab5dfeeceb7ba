/*
 * Searches for devices by broadcasting a fixed UDP probe on port 5513 and turning replies into
 * DeviceInformation records. OnSearchStarting opens the socket that SendPayload later uses. Each
 * reply passed to ParseResponse needs at least 188 bytes; from it come the sender's address, a
 * model name cut from a fixed offset, and the whole reply stored as an extra parameter.
 */
using System;
using System.Net;
using System.Text;

using Gardalor.IpDevices.Discovery;

/// <summary>
/// Поиск устройств Powertone широковещательным запросом.
/// </summary>
public class PowertoneDeviceFinder : UdpDeviceFinderBase
{
    private const int DiscoveryPort = 5513;
    private const string ResponseKey = "PowertoneFinderResponseKey";

    /// <summary>
    /// Trim removes these characters only from both ends of the model field.
    /// </summary>
    private static readonly char[] ModelNameTrimChars = new char[] { '\\', '\0' };
    private static readonly byte[] ProbeMessage = new byte[] { 78, 68, 84, 49, 144, 43, 52, 171, 154, 218, 0, 0, 0, 0, 0, 0, 0, 1 };

    private readonly IPEndPoint broadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, DiscoveryPort);

    protected override byte[] SearchPayload { get
    {
        return ProbeMessage;
    } }

    protected override string ServiceName { get
    {
        return "Ошибка при поиске устройств с помощью Powertone Device Finder     E6B437C8-4CF6-42E3-8FDD-75D59E9FC43A";
    } }

    public override string GetName()
    {
        return "Powertone_PWTSeries_DeviceFinder";
    }

    protected override void OnSearchStarting()
    {
        udpClient = UdpClientFactory.Create(null, DiscoveryPort, false, true, false, true);
    }

    /// <summary>
    /// The response argument is not used; every call sends the same probe to the broadcast address.
    /// </summary>
    protected override void SendPayload(byte[] response)
    {
        udpClient.Send(ProbeMessage, ProbeMessage.Length, broadcastEndPoint);
    }

    protected override DeviceInformation ParseResponse(IPEndPoint endPoint, byte[] data)
    {
        // The model field spans bytes 164 to 187 (164 + 24 = 188), so shorter replies yield null.
        if (data.Length < 188)
        {
            return null;
        }

        byte[] modelBytes = new byte[24];
        Buffer.BlockCopy(data, 164, modelBytes, 0, 24);
        // Trim strips backslash and NUL padding from both ends only, e.g. "ABC\0\0" becomes "ABC";
        // a field of only padding gives an empty name and no record.
        string modelName = Encoding.UTF8.GetString(modelBytes).Trim(ModelNameTrimChars);

        DeviceInformation info = null;
        IPAddress address = endPoint.Address;

        if (address != null && !string.IsNullOrEmpty(modelName))
        {
            info = new DeviceInformation()
            {
                ModelName = modelName,
                IpAddress = address.ToString()
            };

            // The full reply, decoded as UTF-8, is kept under ResponseKey for later readers.
            string response = Encoding.UTF8.GetString(data);
            info.AdditionalParameters.Add(ResponseKey, response);
        }

        return info;
    }
}
