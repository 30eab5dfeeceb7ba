/*
 * Declares a service contract that creates video frame decoders by decoder type or by source key,
 * exposes a DXVA balancer, and builds sound decoders from a sound frame. The Ex variant also
 * receives an existing sound decoder alongside the frame.
 */
using Gardalor;
using QuabeTec.PlatformInvoke;

public interface IDecoderFactory : IService
{
    DecoderBase CreateFrameDecoder(FrameDecoderTypes decoderType, DecodingSubscriberParams parameters, IppDeinterlacingMethod deinterlacingMethod = IppDeinterlacingMethod.Auto);

    DxvaBalancer GetDxvaBalancer();

    DecoderBase CreateDecoderForSource(ChannelSizeKey sourceKey, DecodingSubscriberParams parameters);

    Gardalor.Sound.SoundDecoder CreateSoundDecoderFromFrame(Gardalor.Sound.SoundFrame frame);
    Gardalor.Sound.SoundDecoder CreateSoundDecoderFromFrameEx(Gardalor.Sound.SoundDecoder decoder, Gardalor.Sound.SoundFrame frame);
}
