using Gardalor.RealTimeFrameProviding;

// ReSharper disable once CheckNamespace

internal class GarvolixLiveSubStream : StreamProviderBase8
{
    public GarvolixLiveSubStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override string GetRequestUrl()
    {
        string url =
            "/GarvoLix/1/" + (SubParams.StreamType == Gardalor.StreamTypes.HighResolutionStream ? "1" : "2");
        return url;
    }

    protected override int GetDefaultPort()
    {
        return 554;
    }
}
