/*
 * Streams a panoramic area over RTSP on port 554; the area number from the panoramic mode selects
 * the channel path, so area 2 gives /Streaming/Channels/201.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ip.Cameras.Common.Rtp;

internal class PanoramicStreamSubStream : RtspFrameProvider
{
    public PanoramicStreamSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string GetMediaPath()
    {
        var panoramicMode = (PanoramicModeAreaNumber)ConParams.PanoramicMode;
        var path = string.Format("/Streaming/Channels/{0}01", panoramicMode.AreaNumber);
        return path;
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
