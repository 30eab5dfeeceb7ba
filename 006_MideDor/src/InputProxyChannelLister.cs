/*
 * Lists proxied input channels from /ISAPI/ContentMgmt/InputProxy/channels and turns each reported
 * id into two RTSP channel positions, main and sub stream, on port 554 under
 * DynStreamingChannelsPath. The request runs inside a HashLock keyed by the device address; an
 * empty or null reply gives an empty list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Basic.Utils.Threading;

using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.NetworkPorts;


internal class InputProxyChannelLister : IsapiConnectionHelper
{
	/// <summary>
	/// Picks every numeric id element in the reply, whatever its parent, ignoring case.
	/// </summary>
	private static readonly Regex _channelIdRegex = new Regex(@"<id>(?<channelId>\d+)</id>", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

	public InputProxyChannelLister(ConnectionParameters conParams, CgiCommandExecutor cgiCommandExecutor = null)
		: base(conParams, cgiCommandExecutor)
	{
	}

	public override List<ChannelPosition> ListInputChannels()
	{
		string proxyChannelsListString;
		using (new HashLock<string>(ConParams.Address))//ISAPI proxy channels by address
		{
			proxyChannelsListString = CgiRequestExecutor.ExecuteGetRequest(HttpCgiClient, ConParams, @"/ISAPI/ContentMgmt/InputProxy/channels");
		}

		if (string.IsNullOrEmpty(proxyChannelsListString))
			return new List<ChannelPosition>();

		return ExtractChannelPositions(proxyChannelsListString, DynStreamingChannelsPath);
	}

	private static List<ChannelPosition> ExtractChannelPositions(string channelsString, string isapiPath)
	{
		var channelPositionsList = new List<ChannelPosition>();
		var matches = _channelIdRegex.Matches(channelsString);

		foreach (Match match in matches)
		{
			var serverId = match.Groups["channelId"].Value;
			var cameraChannel = int.Parse(serverId);
			// Stream ids are built by appending text: id 3 gives main 301 and sub 302, both with
			// camera channel 3.
			var mainStreamChannelId = serverId + "01";
			var subStreamChannelId = serverId + "02";

			var mainStreamPosition = GetChannelPosition(mainStreamChannelId, cameraChannel, isapiPath);
			var subStreamPosition = GetChannelPosition(subStreamChannelId, cameraChannel, isapiPath);

			channelPositionsList.Add(mainStreamPosition);
			channelPositionsList.Add(subStreamPosition);
		}

		return channelPositionsList;
	}

	private static ChannelPosition GetChannelPosition(string streamChannelId, int cameraChannel, string isapiPath)
	{
		var urlPath = isapiPath + "/" + streamChannelId;
		// The URL is isapiPath plus "/301" for id 301; the port is fixed at 554 and each position
		// carries ProxyChannelNote.
		return new ChannelPosition(554, streamChannelId, urlPath, (int?)cameraChannel) { Note = ProxyChannelNote };
	}
}
