/*
 * Configures an MPEG-4 stream. It looks up the RTSP port through the camera's parameter CGI, using
 * HTTP on the current port (default 80), switches Port to that result, picks the /mpeg4 path and
 * lets the base class complete setup.
 */
using System;

class Mpeg4StreamProvider : StreamProviderBase {
    public Mpeg4StreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool ConfigureStream() {
        SetDefaultPort(80);
        int rtspPort = Port;
        // After this assignment Port is the RTSP port, while rtspPort still holds the HTTP port
        // that was queried.
        Port = HttpHelper2.GetRtspPort(
            String.Format("http://{0}:{1}{2}", Host, rtspPort,
            "/axis-cgi/admin/param.cgi?action=list&group=Network.RTSP.Port")
            , CameraCredentials);

        // Main and Sub share the /mpeg4 path. Stream types other than these two keep whatever Path
        // already holds.
        if (subParams.StreamType == Gardalor.StreamTypes.Main) {
            Path = "/mpeg4";
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Sub) {
            Path = "/mpeg4";
        }
        return base.ConfigureStream();
    }
}
