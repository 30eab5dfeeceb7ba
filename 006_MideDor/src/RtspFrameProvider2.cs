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
	/// <summary>
	/// Asks the camera for its network settings and reads the RTSP port out of the reply.
	/// </summary>
	protected override int GetTcpPort()
	{
		const string a = "/cgi-bin/basic.cgi?msubmenu=ip&action=view";
		// The parse result is ignored, so a reply without "rtsp_port:" falls back to 554.
		var b = string.Join("\n", HttpDeviceHelper.GetLines(credentials, "http://" + conParams.Address + a)); int c; TryParseRtspPort(b, out c);
		return c;
	}
	internal static bool TryParseRtspPort(string a, out int c)
	{
		var b = Regex.Match(a, "rtsp_port:(?<rtspPort>\\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		// Sets c to 554 and returns false when there is no match; int.Parse throws if the digits
		// overflow an int.
		if (!b.Success) { c = 554; return false; } c = int.Parse(b.Groups["rtspPort"].Value); return true;
	}
}
