/*
 * Finds cameras by broadcasting a fixed probe to UDP port 6666 and taking replies on port 6667.
 * The base class drives the search, and OnSearchStarting must create udpClient before SendPayload
 * uses it. Each reply is Base64 text. Its decoded bytes are bit-inverted and read as ASCII, and
 * the resulting string is attached to the device information under DiscoveryResponseKey.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

internal class BewardDeviceFinder : Gardalor.IpDevices.Discovery.UdpDeviceFinderBase
{
    private readonly static byte[] discoveryProbe =
        {
            0x75, 0x34, 0x61, 0x52, 0x6e, 0x72, 0x79, 0x51, 0x6b, 0x35, 0x43, 0x4e, 0x30, 0x38, 0x2f, 0x50, 0x30, 0x38, 0x44, 0x41, 0x77, 0x4d, 0x44, 0x2f
        };

    const int SendPort = 6666; // отправка
    const int ListenPort = 6667; // прослушивание

    /// <summary>
    /// Ответ формата: байтовый массив с данными, представляю строку формат которой: "u4aRnryQk5CN08/Configuration/CamerasParameters/_8085_8088_0_10/P08DAwMD/MAC=002107FA081B/IP=192.168.1.202/Mask=255.255.255.0/Gate=192.168.1.170/Port=80/PortRTSP=554/Version=2.2.68.0/PortHTTPS=0/deviceType=256"
    /// Шифровка пароля: Строка > ASC II массив > xor 255 > base64 encoding
    /// </summary>
    public const string DiscoveryResponseKey = "BewardDiscoveryResponseKey";

    public override string GetName()
    {
        return "Beward_DeviceFinder";
    }

    protected override void OnSearchStarting()
    {
        udpClient = UdpClientFactory.Create(null, ListenPort, false, true, false, false);
    }

    protected override void SendPayload(byte[] data)
    {
        // Sending to the broadcast address reaches every device on the local segment, and replies
        // arrive on the separate listen port.
        udpClient.Send(data, data.Length, new IPEndPoint(IPAddress.Broadcast, SendPort));
    }

    protected override Gardalor.IpDevices.Discovery.DeviceInformation ParseResponse(IPEndPoint remoteEndPoint, byte[] receiveData)
    {
        var answerData = BitConverterHelper.DecodeBase64(Encoding.ASCII.GetString(receiveData));

        // XOR with 0xFF flips every bit, which undoes the inversion applied before Base64
        // encoding.
        for (int i = 0; i < answerData.Length; i++)
            answerData[i] = (byte)(answerData[i] ^ 0xFF);

        string str = Encoding.ASCII.GetString(answerData);

        string ip = remoteEndPoint.Address.ToString();
        // When the reply's source is reported as IPAddress.Any, the first four-part dotted number
        // in the decoded text is used instead. If no such text is found, ip is left empty.
        if (object.Equals(remoteEndPoint.Address, IPAddress.Any))
        {
            ip = Regex.Match(str, @"(\d{1,3}\.){3}\d{1,3}").Value;
        }

        var deviceInfo = new Gardalor.IpDevices.Discovery.DeviceInformation
        {
            IpAddress = ip
        };
        deviceInfo.AdditionalParameters.Add(DiscoveryResponseKey, str);

        return deviceInfo;
    }

    protected override byte[] SearchPayload
    {
        get { return discoveryProbe; }
    }

    protected override string ServiceName
    {
        // This value is a Russian error message naming the BD-series search, returned as the
        // service name.
        get { return "Ошибка при поиске Beward BD-серии"; }
    }
}
