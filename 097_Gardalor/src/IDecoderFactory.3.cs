/*
 * Declares a service that creates video decoder sessions, either from a decoder type with
 * subscriber parameters and a deinterlacing method that is disabled by default, or from a decoder
 * input; it also creates sound decoders from sound frames.
 */
#region

using Gardalor;
using Gardalor.Sound;
using QuabeTec.PlatformInvoke;

#endregion

public interface IDecoderFactory : IService
{
    DecoderSession CreateDecoder(FrameDecoderTypes decoderType,
        DecodingSubscriberParams subscriberParams, IppDeinterlacingMethod deinterlacingMethod = IppDeinterlacingMethod.Disable);

    CachedDecodingService GetCapabilities();

    DecoderSession CreateDecoder(DecoderInput input,
        DecodingSubscriberParams subscriberParams);

    SoundDecoder CreateSoundDecoderFromFrame(SoundFrame frame);
    SoundDecoder CreateSoundDecoderFromFrameEx(SoundDecoder decoder, SoundFrame frame);
}
