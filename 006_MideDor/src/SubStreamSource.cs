/*
 * Live video source that plays a camera sub-stream over RTSP on TCP port 554, with the media path
 * supplied by a resolver built from the same connection and sub-stream parameters.
 */
using Gardalor.RealTimeFrameProviding;

using Basic;
using Basic.Device.Ip.Cameras.Common.Rtp;

internal class SubStreamSource : RtspFrameProvider
{
    private readonly RtspUrlResolver _rtspPathProvider;

    public SubStreamSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _rtspPathProvider = new RtspUrlResolver(conParams, subParams);
    }

    protected override int GetTcpPort()
    {
        return 554;
    }

    /// <summary>
    /// The resolver is asked for the path on each call; nothing is cached here.
    /// </summary>
    protected override string GetMediaPath()
    {
        string path = _rtspPathProvider.GetMediaPath();
        return path;
    }
}
