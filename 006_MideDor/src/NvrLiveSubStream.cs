/*
 * Provides a live RTSP stream whose media path comes from an NvrMediaPathResolver built from the
 * same connection and substream parameters. Its TCP port is fixed at 554, the standard RTSP port.
 */
using Gardalor.RealTimeFrameProviding;

internal class NvrLiveSubStream : Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider
{
    private readonly NvrMediaPathResolver _mediaPathResolver;

    public NvrLiveSubStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        _mediaPathResolver = new NvrMediaPathResolver(conParams, subParams);
    }

    protected override string GetMediaPath()
    {
        return _mediaPathResolver.ResolveMediaPath();
    }

    protected override int GetTcpPort()
    {
        return 554;
    }
}
