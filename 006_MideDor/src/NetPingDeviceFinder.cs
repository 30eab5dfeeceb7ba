/*
 * Discovers NetPing and UniPing devices by UDP broadcast. OnSearchStarting creates the socket that
 * SendPayload later uses, so it has to run first. SendPayload broadcasts the fixed SearchPayload
 * bytes to port 161 on the local network. ParseResponse turns each reply whose text names a known
 * model into a DeviceInformation carrying the sender's address, and returns null for any other
 * reply.
 */
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;

  /// <summary>
  /// Выполняет поиск устройств 3S: NetPing UniPing
  /// </summary>
class NetPingDeviceFinder : UdpDeviceFinderBase {
  #region CONSTS
  private const int _NETPING_DEVFINDER_PORT = 161;
  #endregion

  #region FIELDS
  private readonly static byte[] _DevDetectMsg = new byte[]{0x30,0x2C,0x02,0x01,0x00,0x04,0x06,0x53,0x57,0x49,0x54,0x43,0x48,0xA3,0x1F,0x02,0x02,0x53,0xD8,0x02,0x01,0x00,0x02,0x01,0x00,0x30,0x13,0x30,0x11,0x06,0x0B,0x2B,0x06,0x01,0x04,0x01,0x81,0xC9,0x00,0x00,0x01,0x00,0x04,0x02,0x01,0x00};
  private readonly Regex _modelRegex = new Regex("(?<modelname>(UniPing|NetPing)\\s*(RS485|IO\\s*v2|Server\\s*Solution|v3)*\\s*(v3\\/SMS)*)");
  #endregion

  #region PROPERTIES

  public override string GetName() {
    return "NetPing_DeviceFinder";
  }

  protected override byte[] SearchPayload {
    get { return _DevDetectMsg; }
  }

  protected override string ServiceName {
    get { return "Ошибка при поиске NetPing {F8B1B0D5-781D-4AC0-99FB-7268F28B3935}"; }
  }

  #endregion

  #region METHODS

  /// <summary>
  /// Инициализирует сокет для передачи данных обнаружения устройств
  /// </summary>
  protected override void OnSearchStarting() {
    // Port 0 lets the OS pick a free local port, and broadcasting must be enabled, otherwise
    // sending to the broadcast address fails with a SocketException.
    udpClient = new System.Net.Sockets.UdpClient(0) { EnableBroadcast = true };
  }

  /// <summary>
  /// Отправка данных broadcast-ом по указанному порту
  /// </summary>
  protected override void SendPayload(byte[] msg) {
    udpClient.Send(msg, msg.Length, new IPEndPoint(IPAddress.Broadcast, _NETPING_DEVFINDER_PORT));
  }

  /// <summary>
  /// Построение информации об устройстве на основе ответа
  /// </summary>
  protected override DeviceInformation ParseResponse(IPEndPoint point, byte[] response) {
    string utf8ReceiverDevInfo = Encoding.UTF8.GetString(response);
    Match match = _modelRegex.Match(utf8ReceiverDevInfo);
    if (match.Success) {
      // ModelName is the whole matched text, e.g. a reply containing "UniPing RS485" yields that
      // string, and whitespace after the name can be included.
      DeviceInformation devInfo = new DeviceInformation() {
        IpAddress = point.Address.ToString(),
        BrandName = "NetPing",
        ModelName = match.Value
      };
      return devInfo;
    }

    return null;
  }
  #endregion
}
