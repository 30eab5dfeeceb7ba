using Gardalor;
using Gardalor.RealTimeFrameProviding;
using System.Text.RegularExpressions;
using Basic.Protocols.RtspRtp.Rtsp;
using System.Collections.Generic;
class RtspFrameProvider2 : RtspStreamBase2
{
	public RtspFrameProvider2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
	{
		ConnectionTypes = new List<ConnectionType>()
		{ ConnectionType.Tunneled , ConnectionType.TCP , ConnectionType.UDP, };
	}

	protected override string GetStreamPath() => "/mpeg4/media.smp";
	/// <summary>
	/// Asks the camera for its network settings and reads the RTSP port out of the reply.
	/// </summary>
	protected override int GetRtspPort()
	{
		const string a = "/cgi-bin/basic.cgi?msubmenu=ip&action=view";
		// The parse result is ignored, so a reply without "rtsp_port:" falls back to 554.
		var b = HttpRequestHelper.ExecuteGetRequest(_httpSender, base.ConParams, a); int c; TryParseRtspPort(b, out c);
		return c;
	}
	internal static bool TryParseRtspPort(string a, out int c)
	{
		var b = Regex.Match(a, "rtsp_port:(?<rtspPort>\\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
		// Sets c to 554 and returns false when there is no match; int.Parse throws if the digits
		// overflow an int.
		if (!b.Success) { c = 554; return false; } c = int.Parse(b.Groups["rtspPort"].Value); return true;
	}

	private readonly HttpRequestSender _httpSender = new HttpRequestSender(false);
}
