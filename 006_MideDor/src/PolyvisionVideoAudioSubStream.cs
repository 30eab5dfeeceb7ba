using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ip.Cameras.Common.Rtp;

/// <summary>
/// The Polyvision P-series cameras' video and audio stream (PolyvisionPlugin maps its live stream types here): RTSP. No file
/// names the cameras' path or port: the root path and the standard RTSP port 554 (the PVC type's MjpegSubStream's default),
/// which a port the channel sets for 554 replaces, as the base does.
/// </summary>
class PolyvisionVideoAudioSubStream : RtspFrameProvider
{
    public PolyvisionVideoAudioSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }

    protected override int GetTcpPort()
    {
        return 554;
    }

    protected override string GetMediaPath()
    {
        return "/";
    }
}
