/*
 * Opens an RTSP stream whose port is parsed by RtspUrlParser, per stream type, from the camera's
 * text reply to an HTTP readfile query. The media path is "/livestream" for every stream type, and
 * RtspFrameProvider then connects.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Basic;

using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

public class LiveStreamProvider : RtspFrameProvider
{
    public LiveStreamProvider(
        ConnectionParameters conParams,
        SubStreamParameters subParams
        )
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        base.SetServerAndPort(80);

        string url = string.Format("http://{0}:{1}{2}",
            this.ipAddress,
            this.port,
            "/cgi-bin/readfile.cgi?query=RTSP");

        // The query goes to port 80, set just above.
        string response = HttpDeviceHelper.GetTextWithOptions(this.credentials, url,
            false, true, null, "\r\n", false,
            15000);

        this.port =
            RtspUrlParser.ParseRtspPort(response, this.subParams.StreamType);

        this.auxiliaryText = this.GetMediaPath();
        return base.OpenStream(b);
    }

    protected override string GetMediaPath()
    {
        return "/livestream";
    }
}
