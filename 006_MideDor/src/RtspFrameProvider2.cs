/*
 * Pulls media over RTSP from "/mpeg4/media.smp", trying an HTTP connection before TCP. The RTSP
 * port is read from the device's network settings page rather than fixed.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System.Text.RegularExpressions;
using Basic.Protocols.RtspRtp.Rtsp;
using System.Collections.Generic;
using Basic.Device.Ip.Cameras.Common.Rtp;
class RtspFrameProvider2 : RtspFrameProvider
{
	public RtspFrameProvider2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
		client.ConnectionOrder = RtspProtocolConnectionOrder.FirstHTTPThenTCP;
	}

	protected override string GetMediaPath() => "/mpeg4/media.smp";
	protected override int GetTcpPort()
	{
		const string path = "/cgi-bin/basic.cgi?msubmenu=ip&action=view";
		// The page lines are joined with newlines and searched as one string; the bool result is
		// ignored, so a page without the field still yields the default port.
		var reply = string.Join("\n", HttpDeviceHelper.GetLines(credentials, "http://" + conParams.Address + path)); int rtspPort; TryParseRtspPort(reply, out rtspPort);
		return rtspPort;
	}
	internal static bool TryParseRtspPort(string reply, out int rtspPort)
	{
		// Case is ignored, so "RTSP_Port:8554" matches and gives 8554.
		var portMatch = Regex.Match(reply, "rtsp_port:(?<rtspPort>\\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		// Sets rtspPort to 554 and returns false when there is no match; int.Parse throws if the
		// digits overflow an int.
		if (!portMatch.Success) { rtspPort = 554; return false; } rtspPort = int.Parse(portMatch.Groups["rtspPort"].Value); return true;
	}
}
