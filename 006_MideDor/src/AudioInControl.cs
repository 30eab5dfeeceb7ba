/*
 * Supplies the relative CGI paths that the HTTP audio control base uses to get a UID and then
 * start, keep alive and stop an inbound (mode=in) audio session for that UID.
 */
using Gardalor.RealTimeFrameProviding;

public class AudioInControl : HttpAudioControl
{
    public AudioInControl(ConnectionParameters conParams) : base(conParams)
    {
    }

    protected override string BuildStartUrl(string uid)
    {
        return string.Format("/cgi-bin/audio?connect=start&protocol=http&mode=in&UID={0}", uid);
    }

    protected override string BuildGetUidUrl()
    {
        return "/cgi-bin/getuid?FILE=1&vcodec=jpeg";
    }

    protected override string BuildKeepAliveUrl(string uid)
    {
        return "/cgi-bin/keep_alive?uid=" + uid + "&mode=audio&protocol=http&stream=1";
    }

    protected override string BuildStopUrl(string uid)
    {
        return string.Format("/cgi-bin/audio?connect=stop&protocol=http&mode=in&UID={0}", uid);
    }
}
