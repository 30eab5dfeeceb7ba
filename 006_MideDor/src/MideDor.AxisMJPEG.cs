using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using System.Threading;

public class RtspMjpegProvider : RtspFrameProvider
{
    RtspPortResolver4 _requestParams;

    /// <summary>
    /// Initializes a new instance of the <see cref="RtspMjpegProvider"/> class
    /// </summary>
    /// <param name="conParams">The camera connection parameters</param>
    /// <param name="subParams">The substream parameters</param>
    public RtspMjpegProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions4.SetTimeout(5);
        StreamOptions4.SetEncodingType(EncodingFormats.Windows1251);
    }

    /// <summary>
    /// Same sequence as the H.264 provider: HTTP defaults, then the RTSP port lookup, then the URI.
    /// </summary>
    protected override bool OpenStream(CancellationToken cancelToken)
    {
        SetServerAndPort(80);

        // Create an RTSP request params object
        _requestParams = new RtspPortResolver4(credentials, ipAddress, port);
        // Obtain the RTSP port
        port = _requestParams.GetRTSPPort(RtspPortResolver4.RtspCmdPortKey, RtspPortResolver4.DefaultRtspPort);

        // Define the RTSP MJPEG part
        auxiliaryText = GetFallbackPath();

        // Add the RTSP MJPEG URI
        ContentBase = string.Format("rtsp://{0}:{1}{2}", ipAddress, port, auxiliaryText);

        return base.OpenStream(cancelToken);
    }

    protected string GetPrimaryPath()
    {
        return null;
    }

    protected string GetFallbackPath()
    {
        return @"/mjpeg";
    }
}
