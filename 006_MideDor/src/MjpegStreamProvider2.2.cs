/*
 * Configures an MJPEG stream. It first asks the camera's parameter CGI, over HTTP on the current
 * port (80 if none is set), for its RTSP port and adopts it, then selects the /mjpeg path and
 * hands off to the base configuration.
 */
using System;

class MjpegStreamProvider2 : StreamProviderBase {
    public MjpegStreamProvider2(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool ConfigureStream() {
        SetDefaultPort(80);
        int rtspPort = Port;
        // rtspPort captures the HTTP port before this call replaces Port with the RTSP port.
        Port = HttpHelper2.GetRtspPort(
            String.Format("http://{0}:{1}{2}", Host, rtspPort,
            "/axis-cgi/admin/param.cgi?action=list&group=Network.RTSP.Port")
            , CameraCredentials);

        // Both Main and Sub map to /mjpeg. Any other stream type leaves Path unchanged.
        if (subParams.StreamType == Gardalor.StreamTypes.Main) {
            Path = "/mjpeg";
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Sub) {
            Path = "/mjpeg";
        }
        return base.ConfigureStream();
    }
}
