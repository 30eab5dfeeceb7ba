using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.Discovery;

// Moved verbatim out of the out _MideDor_AssemblyPluginMideDor.cs, its hooks renamed to 003's UdpDeviceFinderBase's.
internal class EtroVisionDeviceFinder : UdpDeviceFinderBase
{
	/// <summary>
	/// This exact byte sequence is sent as the discovery probe, and its length fixes the size of
	/// every send.
	/// </summary>
	private static readonly byte[] ProbePayload = new byte[] { 65, 68, 67, 84, 5, 12, 0, 3, 255, 224, 0, 0 };
	[SpecialName]
    override public String GetName() {
		return "EtroVision_DeviceFinder";
	}

	protected override void OnSearchStarting()
	{
		udpClient = UdpClientFactory.Create(null, 32153, false, true, false, false);
    }

    protected override DeviceInformation ParseResponse(IPEndPoint endPoint, Byte[] data)
    {
        DeviceInformation ret = null;
		String readString = Encoding.ASCII.GetString(data);
		// A model name is a short letter prefix, two to five digits, a letter suffix and optional
		// "-xx" and "/xx" parts; a reply with no such match returns null, so the device is not
		// listed.
		Match match = Regex.Match(readString, @"(\w{1,2})(\d{2,5})(\w{1,2})(-?\w{0,2})(/?\w{0,2})");
		if (!String.IsNullOrEmpty(match.Value))
		{
			ret = new DeviceInformation
			{
				BrandName = "EtroVison",
				ModelName = match.Value,
				IpAddress = ((IPEndPoint)endPoint).Address.ToString()
			};

		}
		return ret;
	}

	[SpecialName]
    protected override Byte[] SearchPayload { get {
		return ProbePayload;
	} }

	[SpecialName]
    protected override String ServiceName { get {
		return "Ошибка при поиске устройств с помощью EtroVision Device Finder";
	} }

	protected override void SendPayload(Byte[] payload)
	{
		// The probe is broadcast to port 32154, while replies are read on the socket bound to
		// 32153; the two ports differ.
		udpClient.Send(ProbePayload, ProbePayload.Length, new IPEndPoint(IPAddress.Broadcast, 32154));
    }
}
