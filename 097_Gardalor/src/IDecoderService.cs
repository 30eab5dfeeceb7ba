/*
 * Service contract that creates video decoders from a decoder type or from a source descriptor,
 * and lists the available decoder formats. It also creates sound decoders from a sound frame; the
 * Ex variant also takes an existing decoder.
 */
using Gardalor;
using Gardalor.RealTimeFrameProviding;using Gardalor.IpDevices;

public interface IDecoderService : IService
{
    MediaDecoder CreateDecoder(
        FrameDecoderTypes frameDecoderType,
        DecodingSubscriberParams subscriberParams,
        QuabeTec.PlatformInvoke.IppDeinterlacingMethod ippDeinterlacingMethod =
            QuabeTec.PlatformInvoke.IppDeinterlacingMethod.IppLeBlop);

    DecoderFormatList GetDecoderFormats();
    MediaDecoder CreateDecoderFromSource(SourceDescriptor frame, DecodingSubscriberParams subscriberParams);
    Gardalor.Sound.SoundDecoder CreateSoundDecoderFromFrame(Gardalor.Sound.SoundFrame frame);
    Gardalor.Sound.SoundDecoder CreateSoundDecoderFromFrameEx(Gardalor.Sound.SoundDecoder decoder, Gardalor.Sound.SoundFrame frame);
}
