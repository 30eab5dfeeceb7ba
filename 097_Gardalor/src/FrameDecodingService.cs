using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;

/// <summary>
/// The decoding service as the server's parts use it (FrameServiceFactory implements it): builds the raw frame of a
/// type and encoding around coded data, the sound converter, the distributor that decodes a provider's stream for a subscriber,
/// and the synchronous decoder that decodes single frames on the caller's thread (the client's archive frame lookup).
/// </summary>
public interface FrameDecodingService
{
    RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData);

    DecodedAsyncDistributor CreateCpuAsyncDistributor(IRawFramesProvider rawFramesProvider, ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber);

    ISoundConverter CreateSoundConverter();

    IAudioDecoder CreateSoundDecoder(bool option = false);

    Gardalor.Sound.ISoundEncoderFabric CreateSoundEncoderFabric();
}
