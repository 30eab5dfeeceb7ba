using System.Net;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
/// <summary>
/// Extensions для ConnectionParameters
/// </summary>
 public static class NetworkAddressHelper
{
	/// <summary>
	/// Возвращает IP-адрес из строкового представления адреса и порта
	/// </summary>
	/// <param name="connectionParameters">Подключение</param>
	/// <returns>IP-адрес</returns>
	public static string GetIpAddress(this ConnectionParameters connectionParameters)
	{
		// Only the host part of Address is returned; any port is dropped.
		return AddressParser.ParseIpAddress(connectionParameters.Address);
	}

	/// <summary>
	/// Возвращает порт из строкового представления адреса и порта адреса или значение порта по-умолчанию
	/// </summary>
	/// <param name="connectionParameters">Подключение</param>
	/// <param name="defaultPort">Порт по-умолчанию</param>
	/// <returns>номер порта</returns>
	public static int GetNetworkPortFromAddress(this ConnectionParameters connectionParameters, int defaultPort = 80)
	{
		// An address without a port gives the default, 80 unless specified.
		var port = AddressParser.GetAddressPart(connectionParameters.Address, Basic.Utils.Network.AddressPart.Port, null);

		if (string.IsNullOrEmpty(port))
		{
			return defaultPort;
		}

		// A non-numeric port throws FormatException; it is not replaced by the default.
		return int.Parse(port);
	}

	/// <summary>
	/// Возвращает экземпляр NetworkCredential из подключения
	/// </summary>
	/// <param name="connectionParameters">Подключение</param>
	/// <returns>данные для авторизации</returns>
	public static NetworkCredential GetCredential(this ConnectionParameters connectionParameters)
	{
		// Null login or password are passed through unchanged.
		return new NetworkCredential(connectionParameters.Login, connectionParameters.Password);
	}

	/// <summary>
	/// Возвращает номер внешнего сетевого порта по ключу порта
	/// </summary>
	/// <param name="connectionParameters">Подключение</param>
	/// <param name="portDescriptor">Дескриптор внешнего сетевого порта для получения</param>
	/// <returns>Внешний сетевой порт, соответствующий ключу</returns>
	public static int GetExternalNetworkPort(this ConnectionParameters connectionParameters, ExternalNetworkPortDescriptor portDescriptor)
	{
		// Throws if the storage has no entry for the descriptor key.
		return connectionParameters.ExternalNetworkPortStorage[portDescriptor.PortKey].PortValue;
	}
}
