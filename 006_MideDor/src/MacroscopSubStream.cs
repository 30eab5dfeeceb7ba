/*
 * Provides RTSP frames for the MP736 device. It learns the RTSP port from the device over HTTP and
 * picks the media path from the stream type.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.MediaStreaming;

public class MacroscopSubStream : RtspFrameProvider {

    public MacroscopSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) {
    }

    /// <summary>
    /// Posts "opType=get" to the device's netinfo CGI and pulls the rtspport value from the reply.
    /// For example, a reply containing rtspport : "8554" gives 8554. An empty reply, or a missing
    /// number, falls back to 554 as StringToInt's default.
    /// </summary>
    protected override int GetTcpPort() {
        string url=string.Format("http://{0}:{1}{2}", ipAddress, HttpPort,"/cgi-bin/netinfo.cgi");
        string s = HttpDeviceHelper.PostFormText(credentials, url, "opType=get",
                                                    System.Text.Encoding.UTF8);
        if (string.IsNullOrEmpty(s))
            return 554;
        var match = System.Text.RegularExpressions.Regex.Match(s, "rtspport\\s*:\\s*\"(?<rtspPort>\\d+)\"",
                                                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        return Basic.ConvertHelper.StringToInt(match.Groups["rtspPort"].Value, 554);
    }

    /// <summary>
    /// Main maps to ch0_0 and Extra maps to ch0_1; any other stream type returns null.
    /// </summary>
    protected override string GetMediaPath() {
        string suffix=null;
        switch (subParams.StreamType) {
            case Gardalor.StreamTypes.Main:
	            suffix = "/ch0_0.h264";
	            break;
            case Gardalor.StreamTypes.Extra:
	            suffix = "/ch0_1.h264";
	            break;
        }
        return suffix;
    }
}
