using Gardalor.RealTimeFrameProviding;

internal class PanoramicStreamSubStream : StreamProviderBase
{
    public PanoramicStreamSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override string StreamingChannelPath()
    {
        var panoramicMode = (PanoramicModeAreaNumber)ConParams.PanoramicMode;
        // The area number is followed by "01". For example, area 2 gives /Streaming/Channels/201.
        var path = string.Format("/Streaming/Channels/{0}01", panoramicMode.AreaNumber);
        return path;
    }

    protected override int DefaultPort()
    {
        // 554 is the standard RTSP port.
        return 554;
    }
}
