/*
 * Chooses an RTSP path from the camera's JPEG profiles, in the same way as the H264 provider. The
 * /getstreaming listing is filtered against the three known JPEG names: the first match becomes
 * the primary path, the last the secondary. The port comes from TryGetSpookPort, or 554 if that
 * fails.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Threading;
using System.Collections.Generic;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

public class JpegStreamProvider : RtspFrameProvider
{
    private readonly List<string> _jpegProfileList = new List<string>() {
        "JPEG1080P",
        "JPEG480P",
        "JPEGCIF",
    };

    public JpegStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        SetServerAndPort(80);
        var storList = CameraHttpHelper.GetProfileNames(credentials, string.Format("http://{0}{1}", conParams.Address, "/getstreaming"));
        string mainStr = string.Empty;
        string subStr = string.Empty;
        var firstPending = true;
        // Trace for JPEG1080P, JPEG480P: the first item sets mainStr and subStr both to
        // "/rtspjpeg1080p", then JPEG480P moves subStr to "/rtspjpeg480p". One match gives both
        // streams the same path.
        foreach (var item in storList)
        {
            if (_jpegProfileList.Contains(item) && firstPending)
            {
                mainStr = "/rtsp" + item.ToLower();
                firstPending = false;
            }

            if (_jpegProfileList.Contains(item) && !firstPending && !string.IsNullOrEmpty(mainStr))
            {
                subStr = "/rtsp" + item.ToLower();
            }
        }
        auxiliaryText = subParams.StreamType == Gardalor.StreamTypes.Primary ? mainStr : subStr;
        // The out argument replaces the port from SetServerAndPort; a failed lookup leaves -1,
        // replaced here by 554.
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
