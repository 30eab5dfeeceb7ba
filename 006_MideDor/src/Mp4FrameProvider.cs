/*
 * Opens an MP4 stream over RTSP, restricted to TCP with keep-alive. It uses a fixed media path and
 * an RTSP port read from the device's parameter list over HTTP.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;

using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;

public class Mp4FrameProvider : RtspFrameProvider
{
    private readonly CgiWebClient _httpReq = new CgiWebClient(false);

	public Mp4FrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
	{
        client.ConnectionOrder = RtspProtocolConnectionOrder.OnlyTCP;
        client.UseKeepAlive = true;
	}

    protected override string GetMediaPath()
    {
        return "/video.mp4";
    }

    protected override int GetTcpPort()
    {
        var uri = new RequestSettings(conParams, @"/cgi-bin/view/param?action=list&group=General.System&group=General.Network.RTSP");
        var req = WebRequestFactory.CreateGetRequest(uri);
        var response = _httpReq.DownloadString(req, null, null, null);
        
        // Looks for the R0 port entry first, then R1. A reply holding
        // root.General.Network.RTSP.R0.Port=8554 returns 8554.
        var regex = System.Text.RegularExpressions.Regex.Match(response, @"(?<=root.General.Network.RTSP.R0.Port\s*=\s*)(\d+)");
        if (!string.IsNullOrEmpty(regex.Value))
        {
            return Basic.ConvertHelper.StringToInt(regex.Value, 554);
        }

        regex = System.Text.RegularExpressions.Regex.Match(response, @"(?<=root.General.Network.RTSP.R1.Port\s*=\s*)(\d+)");
        if (!string.IsNullOrEmpty(regex.Value))
        {
            return Basic.ConvertHelper.StringToInt(regex.Value, 554);
        }


        // When neither entry is found, the standard RTSP port 554 is used, the same value passed
        // as the conversion default above.
        return 554;
    }

}
