using Gardalor.RealTimeFrameProviding;

using Basic;

internal class SubStreamSource : RtspStreamBase2
{
    private readonly RtspPathProvider _rtspPathProvider;

    public SubStreamSource(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _rtspPathProvider = new RtspPathProvider(conParams, subParams);
    }

    protected override int GetRtspPort()
    {
        return 554;
    }

    protected override string GetMediaPath()
    {
        string path = _rtspPathProvider.GetRtspMediaPath();
        return path;
    }
}
