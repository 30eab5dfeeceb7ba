/*
 * Chooses an RTSP path from the camera's H264 profiles and a port for the base RTSP provider. The
 * /getstreaming listing is filtered against the three known H264 names: the primary stream takes
 * the first match, the secondary stream the last. The port comes from TryGetSpookPort, or 554 if
 * that fails.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Threading;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class H264StreamProvider4 : RtspFrameProvider
{
    private readonly List<string> _rootProfileList = new List<string>() {
        "H2641080P",
        "H264720P",
        "H264480P",
    };

    public H264StreamProvider4(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        SetServerAndPort(80);
        var storList = CameraHttpHelper.GetProfileNames(credentials, string.Format("http://{0}{1}", conParams.Address, "/getstreaming"));
        string expStr = string.Empty;
        string musStr = string.Empty;
        var exp = false;
        // Trace for H264720P, JPEGCIF, H264480P: the first item sets expStr to "/rtsph264720p"
        // and, in the same pass, musStr too; H264480P then sets musStr to "/rtsph264480p". A
        // single match leaves both equal, none leaves both empty.
        foreach (var item in storList)
        {
            if (_rootProfileList.Contains(item) && !exp)
            {
                expStr = "/rtsp" + item.ToLower();
                exp = true;
            }

            if (_rootProfileList.Contains(item) && exp && !string.IsNullOrEmpty(expStr))
            {
                musStr = "/rtsp" + item.ToLower();
            }
        }
        auxiliaryText = subParams.StreamType == Gardalor.StreamTypes.Primary ? expStr : musStr;
        // The out argument overwrites any port set by SetServerAndPort above; on failure it holds
        // -1 until 554 replaces it.
        if (!CameraHttpHelper.TryGetSpookPort(credentials, conParams.Address, out port))
        {
            port = 554;
        }
        return base.OpenStream(token);
    }

    protected string GetMainStreamUrl()
    {
        return null;
    }

    protected string GetSubStreamUrl()
    {
        return null;
    }
}
