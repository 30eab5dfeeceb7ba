/*
 * Supplies the RTSP path and port for live video: /GarvoLix/1/1 for the main stream, /GarvoLix/1/2
 * for any other stream type, always on TCP port 554.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Gardalor.RealTimeFrameProviding;

// ReSharper disable once CheckNamespace

internal class GarvolixLiveSubStream : RtspFrameProvider
{
    public GarvolixLiveSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        string url =
            "/GarvoLix/1/" + (SubParams.StreamType == Gardalor.StreamTypes.Main ? "1" : "2");
        return url;
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
