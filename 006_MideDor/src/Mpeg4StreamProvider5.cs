/*
 * Opens an MPEG-4 RTSP stream. The RTSP port comes from the camera's HTTP config, the path
 * "/mpeg4/media.amp" gets a resolution query, and RtspFrameProvider connects. The fallback sizes
 * here differ from the H.264 and MJPEG providers.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System.Collections.Specialized;

using Basic;

using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

internal class Mpeg4StreamProvider5 : RtspFrameProvider
{
    public Mpeg4StreamProvider5(
        ConnectionParameters conParams,
        SubStreamParameters subParams
        )
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        base.SetServerAndPort(80);

        // The config request uses the HTTP port from SetServerAndPort(80); this.port then becomes
        // the RTSP port read back, or 554 on an empty reply.
        int port = this.port;
        this.port = CameraHelper.ReadRtspPort(
            string.Format("http://{0}:{1}{2}",
                this.ipAddress,
                port,
                "/config.cgi?action=list&group=Network.RTSP.Port"),
            this.credentials);

        // Both known stream types get the same path; others leave auxiliaryText as it was.
        if (this.subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            this.auxiliaryText =
                "/mpeg4/media.amp" + this.BuildResolutionQuery();
        }
        else if (this.subParams.StreamType == Gardalor.StreamTypes.Sub)
        {
            this.auxiliaryText =
                "/mpeg4/media.amp" + this.BuildResolutionQuery();
        }

        return base.OpenStream(b);
    }

    private string BuildResolutionQuery()
    {
        NameValueCollection r = new NameValueCollection();
        // A resolution set in the ipAddress takes priority. Otherwise a fixed default per stream type
        // is sent, for example main gives "?resolution=1920x1080".
        if (!this.subParams.IsUsingCamResolutionSetting)
        {
            // VideoResolution is converted to a code and encoded as the "resolution" query
            // parameter.
            string r2 = ResolutionFormatter.ToResolutionCode(this.subParams.VideoResolution);
            r.Add("resolution", r2);
            return ClientInfo.ToQueryString(r);
        }

        if (this.subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            return "?resolution=1920x1080";
        }

        // Returned for Sub and any other non-Main type.
        return "?resolution=640x360";
    }
}
