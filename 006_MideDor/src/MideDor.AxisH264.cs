using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Deprecated;
using System.Threading;

/// <summary>
/// A video stream provider for IP cameras featuring H.264 video with support of NAL unit validation
/// </summary>
public class RtspH264Provider : RtspFrameProvider
{
    RtspPortResolver4 _requestParams;

	/// <summary>
	/// Initializes a new instance of the <see cref="RtspH264Provider"/> class
	/// </summary>
	/// <param name="conParams">The camera connection parameters</param>
	/// <param name="subParams">The substream parameters</param>
	public RtspH264Provider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // The 5-second timeout and Windows-1251 encoding are set once per instance, before any
        // connection.
        StreamOptions4.SetTimeout(5);
        StreamOptions4.SetEncodingType(EncodingFormats.Windows1251);
    }

    protected override bool OpenStream(CancellationToken cancelToken)
    {
        // Port 80 is needed first because the RTSP port is queried over HTTP on _camHostPort,
        // which is then overwritten with the RTSP port.
        SetServerAndPort(80);

        // Create an RTSP request params object
        _requestParams = new RtspPortResolver4(credentials, ipAddress, port);
        // Obtain the RTSP port
        port = _requestParams.GetRTSPPort(RtspPortResolver4.RtspCmdPortKey, RtspPortResolver4.DefaultRtspPort);

        // Define the RTSP H.264 part
        if (subParams.StreamType == Gardalor.StreamTypes.Extra)
        {
            auxiliaryText = GetPrimaryPath();
        }
        else
        {
            auxiliaryText = GetFallbackPath();
        }

        // Add the RTSP H.264 URI
        ContentBase = string.Format("rtsp://{0}:{1}{2}", ipAddress, port, auxiliaryText);

        return base.OpenStream(cancelToken);
    }

    protected string GetPrimaryPath()
    {
        return @"/h264";
    }

    protected string GetFallbackPath()
    {
        return @"/3gpp";
    }
}
