/*
 * Opens an MPEG-4 RTSP stream. It reads the RTSP port from the device's parameter CGI over HTTP,
 * sets the "/mpeg4" path for main and extra streams, and then lets RtspFrameProvider open the
 * stream.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

using System;
using System.Threading;

internal class Mpeg4StreamProvider3 : RtspFrameProvider
{

    #region - Initialize object -

    public Mpeg4StreamProvider3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }


    #endregion

    #region - Protected Methods -

    protected override Boolean OpenStream(CancellationToken cancellationToken)
    {
        SetServerAndPort(80);
        int previousPort = port;
        // The query goes over HTTP on the port from SetServerAndPort; the value it returns
        // replaces port before the RTSP connection is made.
        port = CameraHelper.ReadRtspPort($"http://{(string)ipAddress}:{previousPort}{"/axis-cgi/admin/param.cgi?action=list&group=Network.RTSP.Port"}", credentials);
        
        // Main and additional streams use the same path; another stream type leaves auxiliaryText
        // unchanged.
        if (base.subParams.StreamType is Gardalor.StreamTypes.MainStream)
        {
            auxiliaryText = $"/mpeg4";
        }
        else if (base.subParams.StreamType is Gardalor.StreamTypes.Extra)
        {
            auxiliaryText = $"/mpeg4";
        }

        // Runs after port and auxiliaryText are updated, since the base stream opening uses both.
        return base.OpenStream(cancellationToken);
    }
    #endregion
}
