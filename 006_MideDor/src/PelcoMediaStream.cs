using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The Pelco IPSXME036-2X's stream (PelcoPlugin: MPEG-2 TS, MJPEG or MPEG-4 for the primary and the secondary channel,
/// over the device's own connection). No file tells its wire format, so it is the camera's RTSP stream, whose SDP
/// carries any of the three formats: the main stream at /stream1, any other at /stream2, on RTSP's port 554 (the
/// channel's mapped 554, or its HTTP port for RTSP over HTTP, as the base takes them).
/// </summary>
internal class PelcoMediaStream : RtspFrameProvider
{
    public PelcoMediaStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        if (SubParams.StreamType != Gardalor.StreamTypes.Main)
            return "/stream2";
        return "/stream1";
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
