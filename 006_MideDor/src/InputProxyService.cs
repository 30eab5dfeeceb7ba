/*
 * Lists the device's input-proxy channels over ISAPI. It fetches the channel list while holding a
 * lock keyed by the device address, then pulls every numeric id out of the XML with a regex. Each
 * id becomes two RTSP channels on port 554 over TCP.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Threading;

internal class InputProxyService : IsapiSourceBase
{

	private const string InputsProxyChannelsUri = "/ISAPI/ContentMgmt/InputProxy/channels";

	public InputProxyService(ConnectionParameters connParams)
		: base(connParams)
	{
	}

	public override List<InputProxyChannel> GetChannels()
	{
		string respIsapi;
		// The lock covers only the HTTP request; parsing runs after it is released.
		using (new HashLock<string>(ConParams.Address))
		{

			respIsapi = CameraCommandSender.ExecuteGetRequest(httpClient, ConParams, InputsProxyChannelsUri);
		}
		// A null or empty response yields an empty list rather than an error.
		if (string.IsNullOrEmpty(respIsapi))
		{
			return new List<InputProxyChannel>();
		}
		// Сразу возвращаем
		return ParseInputChannels(respIsapi, ChannelsPath);

	}


	internal static List<InputProxyChannel> ParseInputChannels(string respIsapi, string xmlRpcAddrPattern)
	{
		var lst = new List<InputProxyChannel>();
		var matches = ChannelIdReg.Matches(respIsapi);
		foreach (Match match in matches)
		{
			var idStr = match.Groups["channelId"].Value;
			// Each id gets the suffixes 01 and 02: id 3 gives channels 301 and 302, whose URLs are
			// the pattern followed by /301 and /302.
			var ip1Id = idStr + "01";
			var ip2Id = idStr + "02";
			var ip1 = CreateIpAccessHelper(ip1Id, xmlRpcAddrPattern);
			var ip2 = CreateIpAccessHelper(ip2Id, xmlRpcAddrPattern);
			lst.Add(ip1);
			lst.Add(ip2);
		}
		return lst;
	}

	private static InputProxyChannel CreateIpAccessHelper(string ipId, string xmlRpcAddrPattern)
	{
		var url = xmlRpcAddrPattern + "/" + ipId;
		return new InputProxyChannel(554, ipId, url) { Transport = RtpOverTcp };
	}

	private static readonly Regex ChannelIdReg = new Regex(@"<id>(?<channelId>\d+)</id>",
		RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

}
