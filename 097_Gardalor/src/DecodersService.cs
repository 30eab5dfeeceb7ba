/*
 * Declares the decoder service contract and its delegate types. The service builds video decoders
 * from an input type or a source frame with subscriber parameters, and sound decoders from a sound
 * frame.
 */
using System;
using Gardalor;
using QuabeTec.PlatformInvoke;

public delegate bool DecoderPredicate(DecodeContext decoder);
/// <summary>
/// These two delegates have identical signatures, but as distinct delegate types they cannot be
/// assigned to each other.
/// </summary>
public delegate void ChannelStreamHandler(Gardalor.IpDevices.ChannelStreamTypes channelStreamType, Guid subscriberId);
public delegate void ChannelStreamCallback(Gardalor.IpDevices.ChannelStreamTypes channelStreamType, Guid subscriberId);

public interface IDecoderService : IService
{
    /// <summary>
    /// Deinterlacing defaults to Disabled when the argument is omitted.
    /// </summary>
    DecodeContext CreateVideoDecoder(FrameDecoderTypes inputType, DecodingSubscriberParams subscriberParams, IppDeinterlacingMethod deinterlacingMethod = IppDeinterlacingMethod.Disabled);

    DecoderInfo GetServiceInternal();

    DecodeContext CreateDecoderFromSource(ChrFrame frame, DecodingSubscriberParams subscriberParams);

    Gardalor.Sound.SoundDecoder CreateSoundDecoderFromFrame(Gardalor.Sound.SoundFrame frame);
    Gardalor.Sound.SoundDecoder CreateSoundDecoderFromFrameEx(Gardalor.Sound.SoundDecoder decoder, Gardalor.Sound.SoundFrame frame);
}
