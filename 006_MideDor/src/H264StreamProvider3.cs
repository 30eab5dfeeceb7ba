/*
 * Opens an H.264 RTSP stream from a camera. It first queries the camera's HTTP config for the RTSP
 * port, then sets the media path with a resolution query, and leaves the connection itself to
 * RtspFrameProvider. BuildResolutionQuery either formats the configured resolution or falls back
 * to a fixed size per stream type.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Collections.Specialized;

using Basic;

using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

internal class H264StreamProvider9 : RtspFrameProvider
{
    public H264StreamProvider9(
        ConnectionParameters conParams,
        SubStreamParameters subParams
        )
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        base.SetServerAndPort(80);

        // Keeps the HTTP port from SetServerAndPort(80) for the config request, because this.port
        // is then replaced by the RTSP port from the reply; an empty reply gives 554.
        int port = this.port;
        this.port = CameraHelper.ReadRtspPort(
            string.Format("http://{0}:{1}{2}",
                this.ipAddress,
                port,
                "/config.cgi?action=list&group=Network.RTSP.Port"),
            this.credentials);

        // Main and Sub get the same path; any other stream type leaves auxiliaryText unchanged.
        if (this.subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            this.auxiliaryText =
                "/h264/media.amp" + this.BuildResolutionQuery();
        }
        else if (this.subParams.StreamType == Gardalor.StreamTypes.Sub)
        {
            this.auxiliaryText =
                "/h264/media.amp" + this.BuildResolutionQuery();
        }

        return base.OpenStream(b);
    }

    private string BuildResolutionQuery()
    {
        NameValueCollection r = new NameValueCollection();
        // A resolution set in the ipAddress takes priority. Otherwise the defaults are 1600x1200 for
        // the main stream and 640x480 for the sub stream.
        if (!this.subParams.IsUsingCamResolutionSetting)
        {
            // The chosen VideoResolution becomes a code, which ClientInfo.ToQueryString encodes
            // under the key "resolution".
            string r2 = ResolutionFormatter.ToResolutionCode(this.subParams.VideoResolution);
            r.Add("resolution", r2);
            return ClientInfo.ToQueryString(r);
        }

        if (this.subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            return "?resolution=1600x1200";
        }
        // Reached for Sub and for any other non-Main type.
        return "?resolution=640x480";
    }
}
