/*
 * Opens an H.264 RTSP stream. It first asks the device's parameter CGI over HTTP for the RTSP
 * port, then sets the stream path, and finally hands over to RtspFrameProvider to open the stream
 * with those values.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

using System.Threading;

internal class H264StreamProvider3 : RtspFrameProvider
{
    #region - Initialize object -

    public H264StreamProvider3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    #endregion

    #region - Main methods -

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        SetServerAndPort(80);
        int previousPort = port;
        // The HTTP query goes to the port set by SetServerAndPort. Its result then replaces port,
        // so base.OpenStream connects to the RTSP port.
        port = CameraHelper.ReadRtspPort($"http://{(string)ipAddress}:{previousPort}{"/axis-cgi/admin/param.cgi?action=list&group=Network.RTSP.Port"}", credentials);
        
        // Main and additional streams use the same path; another stream type leaves auxiliaryText
        // unchanged.
        if (base.subParams.StreamType == Gardalor.StreamTypes.MainStream)
        {
            auxiliaryText = $"/h264";
        }
        else if (base.subParams.StreamType == Gardalor.StreamTypes.Extra)
        {
            auxiliaryText = $"/h264";
        }

        // Must come last, because the base reads the port and auxiliaryText set above.
        return base.OpenStream(cancellationToken);
    }
    #endregion

}
