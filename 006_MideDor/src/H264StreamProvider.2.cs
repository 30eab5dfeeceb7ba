/*
 * Configures an H.264 stream. It queries the camera's parameter CGI over HTTP on the current port
 * (80 by default) for the RTSP port, uses that as the stream port, and selects the /h264 path
 * before base configuration.
 */
using System;

class H264StreamProvider : StreamProviderBase {
    public H264StreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
        Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool ConfigureStream() {
        SetDefaultPort(80);
        int rtspPort = Port;
        // The lookup result overwrites Port, so rtspPort actually holds the HTTP port used for the
        // query.
        Port = HttpHelper2.GetRtspPort(
            String.Format("http://{0}:{1}{2}", Host, rtspPort,
            "/axis-cgi/admin/param.cgi?action=list&group=Network.RTSP.Port")
            , CameraCredentials);

        // Main and Sub both get /h264. Other stream types keep the existing Path.
        if (subParams.StreamType == Gardalor.StreamTypes.Main) {
            Path = "/h264";
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Sub) {
            Path = "/h264";
        }

        return base.ConfigureStream();
    }
}
