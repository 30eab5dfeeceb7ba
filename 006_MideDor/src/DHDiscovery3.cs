using Gardalor.IpDevices.Discovery;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Multicast finder that sends a fixed search packet and builds one device entry per reply, with
/// the web port taken from the reply body.
/// </summary>
internal class DHDiscovery3 : MulticastDiscoveryFinder
{
	public const string DiscoveryResponseKey = "BelravioDiscoveryResponseKey";

	private const int RESPONSE_HEADER_LENGTH = 32;

	private const int LOCAL_PORT = 37810;

	private readonly int APP_PORT = 37810;

	private readonly string MULTICAST_IP = "239.255.255.251";

	private static readonly byte[] RequestData = new byte[]
	{
		0x20,
		0x00,
		0x00,
		0x00,
		0x44, 0x48, 0x49, 0x50,
		0x00,
		0x00,
		0x00,
		0x00,
		0x00,
		0x00,
		0x00,
		0x00,
		0x3E,
		0x00,
		0x00,
		0x00,
		0x00,
		0x00,
		0x00,
		0x00,
		0x3E,
		0x00,
		0x00,
		0x00,
		0x00,
		0x00,
		0x00,
		0x00,
		0x7B,
		0x20,
		0x22,
		0x6D,
		0x65,
		0x74,
		0x68,
		0x6F,
		0x64,
		0x22,
		0x20,
		0x3A,
		0x20,
		0x22,
		0x44,
		0x48,
		0x44,
		0x69,
		0x73,
		0x63,
		0x6F,
		0x76,
		0x65,
		0x72,
		0x2E,
		0x73,
		0x65,
		0x61,
		0x72,
		0x63,
		0x68,
		0x22,
		0x2C,
		0x20,
		0x22,
		0x70,
		0x61,
		0x72,
		0x61,
		0x6D,
		0x73,
		0x22,
		0x20,
		0x3A,
		0x20,
		0x7B,
		0x20,
		0x22,
		0x6D,
		0x61,
		0x63,
		0x22,
		0x20,
		0x3A,
		0x20,
		0x22,
		0x22,
		0x20,
		0x7D,
		0x20,
		0x7D,
		0x0A
	};

	private readonly Regex SearchRegex = new Regex("method\"\\s*:\\s*\"DHDiscover\\.search", RegexOptions.IgnoreCase);

	private readonly Regex HttpPortRegex = new Regex("HttpPort\\\"\\s*:\\s*(?<httpPort>\\d+)", RegexOptions.IgnoreCase);

	protected override byte[] SearchPayload
	{
		get
		{
			return RequestData;
		}
	}

	protected override string ServiceName
	{
		get
		{
			return "An error occurred while searching for devices with BELRAVIO Device Finder";
		}
	}

	public override string GetName()
	{
		{
			return "BelravioDeviceFinder";
		}
	}

	protected override int MulticastPort
	{
		get
		{
			return this.APP_PORT;
		}
	}

	protected override string MulticastGroupAddress
	{
		get
		{
			return this.MULTICAST_IP;
		}
	}

	protected override void OnSearchStarting()
	{
		// Binds the same local port the devices answer on; only one finder per host can hold it at
		// a time.
		this.udpClient = new UdpClient(LOCAL_PORT)
		{
			Client = 
			{
				ReceiveTimeout = 15000,
				SendTimeout = 15000
			}
		};
	}

	protected override DeviceInformation ParseResponse(IPEndPoint endpoint, byte[] rawData)
	{
		// Replies shorter than the header carry no body to parse and are dropped.
		if (rawData == null || rawData.Length < RESPONSE_HEADER_LENGTH)
		{
			return null;
		}
		// Skips the fixed binary header and reads the rest of the datagram as ASCII text; the
		// length check above keeps the offset in range.
		string @string = Encoding.ASCII.GetString(rawData, RESPONSE_HEADER_LENGTH, rawData.Length - RESPONSE_HEADER_LENGTH);
		if (string.IsNullOrEmpty(@string))
		{
			throw new ArgumentNullException(@string);
		}
		// A reply that still carries the search method is this host's own multicast request or
		// another finder's, not a device, so it is ignored.
		if (this.SearchRegex.IsMatch(@string))
		{
			return null;
		}
		DeviceInformation deviceInformation = new DeviceInformation
		{
			IpAddress = endpoint.Address.ToString()
		};
		// When the reply has no HttpPort field the group value is empty and the port falls back to
		// 80.
		string value = this.HttpPortRegex.Match(@string).Groups["httpPort"].Value;
		int port = Basic.ConvertHelper.StringToInt(value, 80);
		deviceInformation.AddPort(port, 80, "WebPort");
		// The full reply text is kept under the same key as DiscoveryResponseKey so later steps
		// can read other fields from it.
		deviceInformation.AdditionalParameters.Add("BelravioDiscoveryResponseKey", @string);
		return deviceInformation;
	}
}
