using System.Collections.Generic;
using System.Net;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Gardalor.Config;

/// <summary>
/// The out AtEvents.cs's E4 bullet stream derives from it. Gives an RTSP stream its port, media path and stream kind from
/// the stream's index. Port and paths follow the Apix family's built RTSP driver CameraStreamProvider3: the port is the
/// camera's Network.RTSP.Port (554 when it does not answer), the path is "/h264", "/jpeg" or "/mpeg4" by format, the
/// index above 1 appended as "_2" (as its "/h264_2" sub-stream).
/// </summary>
internal abstract class StreamIndexMapperBase
{
    private const int DefaultRtspPort = 554;

    protected abstract int GetStreamIndex(StreamTypes streamType, VideoStreamFormats streamFormat);

    public NetworkStreamType GetNetworkStreamType(bool isSoundOn)
    {
        return isSoundOn ? NetworkStreamType.VideoAndAudio : NetworkStreamType.VideoOnly;
    }

    public int GetPort(NetworkCredential credentials, string address)
    {
        Dictionary<string, string> values = HttpDeviceHelper.GetKeyValues(credentials,
            string.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port", address));
        string value;
        int port;
        if (values != null && values.TryGetValue("Network.RTSP.Port", out value) && int.TryParse(value, out port))
            return port;
        return DefaultRtspPort;
    }

    public string CreateMediaPath(StreamTypes streamType, VideoStreamFormats streamFormat)
    {
        int index = GetStreamIndex(streamType, streamFormat);
        string path = streamFormat == VideoStreamFormats.H264 ? "/h264" : streamFormat == VideoStreamFormats.MJPEG ? "/jpeg" : "/mpeg4";
        return index > 1 ? path + "_" + index : path;
    }
}
