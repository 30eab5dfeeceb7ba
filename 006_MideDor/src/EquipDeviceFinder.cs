using System.Text;
using System.ServiceModel;
using System.Text.RegularExpressions;

using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;

//////////////////////////////////////////////////
/// <summary>
/// Класс, добавляющий поиск Honeywell Equip в ПО Gardalor.
/// </summary>
internal class EquipDeviceFinder :
	UdpDeviceFinderBase
{ 
    #region props

    /// <summary>
    /// Идентификатор для добавления в параметры
    /// </summary>
    public const string DiscoveryResponseKey = "EquipDiscoveryResponseKey";


    //////////////////////////////////////////////////
    /// <summary>Возвращает идентификатор драйвера устройства</summary>
    /// <returns>Идентификатор драйвера устройства</returns>
    public override string GetName()
    {
        return "EQUIP_DeviceFinder";
    } // DeviceFinderName


    //////////////////////////////////////////////////
    /// <summary>
    /// Перегруженный метод, позволяющий изменить параметры сокета 
    /// </summary>
    protected override void OnSearchStarting()
    {
        udpClient = UdpClientFactory.Create(
            null,                        // Локальный адрес
            5353,                        // Локальный порт
            false,
            true,
            false,
            true);
    } // CreateSocket

    //////////////////////////////////////////////////
    /// <summary>
    /// Регулярное выражние для разбора результата полученного в ответ на ПОИСК
    /// </summary>
    private readonly Regex responseRegex =
        new Regex("_(?<ipAddres>\\d+[.]\\d+[.]\\d+[.]\\d+)_(.*?)H(.*?)");

    //////////////////////////////////////////////////
    /// <summary>Возвращает сообщение об ошибке</summary>
    /// <returns>Сообщение об ошибке</returns>
    protected override string ServiceName { get
    {
        return "Ошибка при поиске устройств с помощью EQUIP Device Finder {691E0E39-F788-45F0-9D8B-7D08CEBDFFB3}";
    } } // ErrorMessage

    //////////////////////////////////////////////////
    /// <summary>
    /// Набор байт, которые высылаем в запросе
    /// </summary>
    private static readonly byte[] probeMessage =
    { 
        0x09, 0x5F, 0x57, 0x68, 0x69, 0x73, 0x74, 0x6C, 0x65, 0x72, 0x04,   // ._Whistler.
        0x5F, 0x74, 0x63, 0x70, 0x05, 0x6C, 0x6F, 0x63, 0x61, 0x6C, 0x00,   // _tcp.local.
        0x00, 0x0C, 0x00, 0x01, 0x00, 0x00, 0x11, 0x94, 0x00, 0x3C, 0x39,   // .........<9
        0x43, 0x59, 0x50, 0x32, 0x5F, 0x30, 0x30, 0x31, 0x46, 0x35, 0x35,   // CYP2_001F55
        0x30, 0x42, 0x31, 0x32, 0x42, 0x43, 0x5F, 0x31, 0x39, 0x32, 0x2E,   // 0B12BC_192.
        0x31, 0x36, 0x38, 0x2E, 0x31, 0x30, 0x30, 0x2E, 0x31, 0x35, 0x33,   // 168.100.153
        0x5F, 0x53, 0x5F, 0x48, 0x44, 0x33, 0x4D, 0x44, 0x49, 0x50, 0x58,   // _S_HD3MDIPX
        0x2D, 0x30, 0x30, 0x31, 0x46, 0x35, 0x35, 0x30, 0x42, 0x31, 0x32,   // -001F550B12
        0x42, 0x43, 0xC0, 0x0C                                              // BC..
    }; // probeMessage

    //////////////////////////////////////////////////
    /// <summary>Возвращает набор байт, которые высылаем в запросе</summary>
    /// <returns></returns>
    protected override byte[] SearchPayload { get
    {
        return probeMessage;
    } } // ProbeMessage
    #endregion props

    #region func

    //////////////////////////////////////////////////
    /// <summary>
    /// Вспомогательный метод, позволяющий дополнить информацию об устройстве
    /// </summary>
    protected override DeviceInformation ParseResponse(System.Net.IPEndPoint remoteAddress, byte[] data)
    {
        var response = Encoding.UTF8.GetString(data);
        var match = this.responseRegex.Match(response);
        if (match.Success)
        {
            var info = new DeviceInformation
            {
                BrandName = "Honeywell",
                ModelName = "EQUIP Series",
                IpAddress = match.Groups["ipAddres"].Value
            };
            info.AdditionalParameters.Add(DiscoveryResponseKey, response);

            return info;
        }

        return null;
    } // ParseDeviceInformation

    //////////////////////////////////////////////////
    /// <summary>
    /// Перегруженный метод, выполняющий отправку запроса
    /// </summary>
    protected override void SendPayload(byte[] request)
    {
        udpClient.Send(
            probeMessage, 
            probeMessage.Length, 
            new System.Net.IPEndPoint(System.Net.IPAddress.Broadcast, 5353)); // универсальный адрес, указывающий, что доставка отправленного пакета должна выполняться всем компьютерам в локальной сети
    } // SendProbe


    #endregion func
} // class EquipDeviceFinder
