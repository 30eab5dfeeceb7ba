/*
 * Finds devices on the local network by broadcasting a fixed UDP probe and turning each reply into
 * a DeviceInformation record. The base class drives the run: OpenSocket creates and binds the
 * client that SendProbe then uses, GetProbePayload supplies the bytes, and ParseDeviceInformation
 * reads a model name from each reply's text.
 */
using Gardalor.IpDevices.Discovery;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;



internal class ArecontDeviceFinder : DeviceFinderBase
{
	/// <summary>
	/// Fixed 22-byte probe, sent unchanged on every discovery run; the same array instance is
	/// returned each time.
	/// </summary>
	private static readonly byte[] ProbePayload = new byte[22]
	{
		65, 114, 101, 99, 111, 110, 116, 95, 86, 105,
		115, 105, 111, 110, 45, 65, 86, 50, 48, 48,
		48, 1
	};

	private IPEndPoint _broadcastEndPoint;

	private const int DiscoveryPort = 69;

	public override string GetFinderName()
	{
		return "ArecontDeviceFinder";
	}

	protected override void OpenSocket()
	{
		_broadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, 69);
		_udpClient = new UdpClient
		{
			Client = 
			{
				ReceiveTimeout = 15000,
				SendTimeout = 15000
			}
		};
		_udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, optionValue: true);
		_udpClient.ExclusiveAddressUse = false;
		// Port 0 lets the system pick a free local port; the reuse options are set before Bind,
		// which is when they take effect.
		_udpClient.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
	}

	protected override string GetDiscoveryErrorText()
	{
		return "Ошибка при поиске устройств с помощью Arecont Device Finder {4C0F3BBB-CE3F-4978-B091-BD2F6639FE18}";
	}

	protected override void SendProbe(byte[] b)
	{
		UdpDatagramSender.Send(_udpClient, b, b.Length, _broadcastEndPoint);
	}

	protected override DeviceInformation ParseDeviceInformation(IPEndPoint endPoint, byte[] response)
	{
		string value;
		try
		{
			string input = Encoding.ASCII.GetString(response);
			// RightToLeft makes the rightmost match win, so a reply containing "AV2000 AV3115"
			// yields "AV3115". An empty match or any failure, such as decoding a null array, falls
			// back to "AV2000".
			value = Regex.Match(input, "(?<modelname>AV\\d\\w*)", RegexOptions.RightToLeft).Groups["modelname"].Value;
			if (string.IsNullOrEmpty(value))
			{
				value = "AV2000";
			}
		}
		catch (Exception ex)
		{
			value = "AV2000";
			ErrorLogger.LogError(ex, "Не удалось выполнить парсинг ответа найденной камеры Arecont");
		}
		return new DeviceInformation
		{
			IpAddress = endPoint.Address.ToString(),
			BrandName = "ARECONT",
			ModelName = value
		};
	}

	protected override byte[] GetProbePayload()
	{
		return ProbePayload;
	}
}
