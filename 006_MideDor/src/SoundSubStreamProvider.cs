/*
 * Configures a sound sub-stream: the constructor sets little-endian bit order and keep-alive on
 * the inherited options, and the stream client is an IsapiBaseProvider built from the connection
 * parameters.
 */
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.Http;

public class SoundSubStreamProvider :
    PsiaStreamProvider
{
    public SoundSubStreamProvider(
        ConnectionParameters conParams,
        SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        StreamOptions4.BitOrder = GBitOrder.LittleEndian;
        StreamOptions4.UseKeepAlive = true;
    }

    protected override PsiaChannelProvider CreateStreamClient()
    {
        return new IsapiBaseProvider(ConParams, null);
    }
}
