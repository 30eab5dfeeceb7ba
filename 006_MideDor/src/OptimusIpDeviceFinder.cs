/*
 * Finds OptimusIP P-Series devices over UDP multicast. OnSearchStarting builds the group endpoint
 * and the shared udpClient, and must run before SendPayload, which sends a packet such as
 * SearchPayload to that endpoint. ParseResponse then turns each reply into device information.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;
using Basic;
using Basic.Protocols.Http;

internal class OptimusIpDeviceFinder : UdpDeviceFinderBase
{
	private const int ProbePort = 3000;
	private const int ListenPort = 6001;
	private const string MulticastAddressText = "234.56.78.9";
	private static readonly IPAddress multicastAddress = IPAddress.Parse(MulticastAddressText);
	private IPEndPoint multicastEndPoint;

	public override string GetName()
	{
			return "OptimusIP P-Series Device Finder";
	}

	protected override void OnSearchStarting()
	{
		this.multicastEndPoint = new IPEndPoint(OptimusIpDeviceFinder.multicastAddress, ProbePort);
		// This sets the inherited udpClient field on port 6001, and SendPayload reuses that same
		// client.
		this.udpClient = UdpClientFactory.Create(null, ListenPort, false, true, false, false);
		this.udpClient.JoinMulticastGroup(IPAddress.Parse("234.56.78.9"));
	}

	protected override DeviceInformation ParseResponse(IPEndPoint endPoint, byte[] data)
	{
		string str = Encoding.ASCII.GetString(data);
		Regex regex = new Regex("\\b(?:\\d{1,3}\\.){3}\\d{1,3}\\b", RegexOptions.IgnoreCase);
		Match match = regex.Match(str);
		if (match.Success)
		{
			DeviceInformation deviceInformation = new DeviceInformation()
			{
				IpAddress = endPoint.Address.ToString()
			};
			deviceInformation.BrandName = "Optimus";
			deviceInformation.ModelName = "IP-P0xx.x";
			return deviceInformation;
		}
		// Null stands for a reply that has no dotted quad.
		return null;
	}

	protected override byte[] SearchPayload
	{
		get
		{
			return new byte[] { 190, 190, 229, 229, 0, 0, 0, 0, 30, 0, 73, 80, 9, 73, 80, 9, 78, 69, 87, 77, 52, 86, 48, 48, 9, 67, 77, 68, 9, 83, 69, 69, 75, 78, 86, 83, 83, 10, 10, 10 };
		}
	}

	protected override string ServiceName
	{
		get
		{
			return "Ошибка при поиске OptimusIP P-Series";
		}
	}

	protected override void SendPayload(byte[] packet)
	{
		udpClient.Send(packet, packet.Length, this.multicastEndPoint);
	}
}
