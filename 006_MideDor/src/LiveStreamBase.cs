/*
 * Live streams for ISAPI devices. The base enables sound, read as little-endian, and uses the
 * plain ISAPI client. PrimaryLiveStream keeps those settings but swaps in the input-proxy client.
 */
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

public class LiveStreamBase : PsiaLiveStream
{
    public LiveStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions2.SoundBitOrder = GBitOrder.LittleEndian;
        StreamOptions2.SetSoundEnabled(true);
    }

    protected override PsiaClient CreateClient()
    {
        return new IsapiSourceBase(ConParams);
    }
}

public class PrimaryLiveStream : LiveStreamBase
{
    public PrimaryLiveStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override PsiaClient CreateClient()
    {
        return new InputProxyService(ConParams);
    }
}
