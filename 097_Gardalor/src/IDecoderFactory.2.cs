/*
 * Service contract that creates decoder handles for a subscriber, either by frame decoder type or
 * by decoder kind, reports decoder info and builds sound decoders from sound frames.
 */
using Gardalor;
using QuabeTec.PlatformInvoke;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.Sound;

public interface IDecoderFactory : IService
{
    /// <summary>
    /// Callers that leave out the deinterlacing method get IPPI_INTER_FIELD, and that default is
    /// compiled into each call site.
    /// </summary>
    IDecoderHandle CreateDecoder(FrameDecoderTypes type, DecodingSubscriberParams subscriber, IppDeinterlacingMethod ippDeinterlacingMethod = IppDeinterlacingMethod.IPPI_INTER_FIELD);
    IDecoderInfo GetDecoderInfo();
    IDecoderHandle CreateDecoderForSubscriber(DecoderKind type, DecodingSubscriberParams subscriber);
    SoundDecoder CreateSoundDecoderFromFrame(SoundFrame frame);
    SoundDecoder CreateSoundDecoderFromFrameEx(SoundDecoder decoder, SoundFrame frame);
}
