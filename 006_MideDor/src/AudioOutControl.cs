/*
 * Outbound audio control: it keeps the inherited UID and keep-alive paths, switches start and stop
 * to mode=out, and takes its session id from the shared container.
 */
using System;

public class AudioOutControl : AudioInControl
{
    public AudioOutControl(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : 
        base(conParams)
    {
    }

    public override string GetSessionId()
    {
        // IProRtspFrameProvider.OpenStream sets this entry under the same connection id, and
        // ClearSources resets it to null.
        string s = Basic.Deprecated.SharedPlace.SharedPlace<Guid, string>.SafeContainer[ConParams.Id];
         return s;
    }

    protected override string BuildStartUrl(string uid)
    {
        return string.Format("/cgi-bin/audio?connect=start&protocol=http&mode=out&UID={0}", uid);
    }

    protected override string BuildKeepAliveUrl(string uid)
    {
        return "/cgi-bin/keep_alive?uid=" + uid + "&mode=audio&protocol=http&stream=1";
    }

    protected override string BuildStopUrl(string uid)
    {
        return string.Format("/cgi-bin/audio?connect=stop&protocol=http&mode=out&UID={0}", uid);
    }
}
