using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// EtroVisionPlugin.cs maps it to the EVxxxx/Nxx series' video streams. RTSP on 003's RtspFrameProvider, on the media
/// path the camera's "/config/stream.cgi" names ("stream_name", read by the vendor's CameraStreamConfigReader), after a
/// "/" as RTSP paths begin; no path named, the base refuses the connect.
/// </summary>
internal class LiveSubStream : RtspFrameProvider
{
    public LiveSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        string streamName = new CameraStreamConfigReader(conParams, subParams).GetRtspMediaPath();
        return streamName == null ? null : "/" + streamName;
    }
}
