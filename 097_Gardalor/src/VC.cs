/*
 * Declares two frame decoders, one for the VC_I and one for the VC_II encoding, that share one
 * pattern. A static constructor builds two decoding rules per type: a Full rule and a partly rule
 * for DefaultDecodings. Each instance registers DecodeInitial for the first rule and DecodeNext
 * for the second. DecodePartly asks the base class for DefaultDecodings, and the base class runs
 * the matching callback. PrimaryFrameDecoder first brings the codec in line with its
 * ReferenceBytes and passes true as the second DecodeFrame argument. SecondaryFrameDecoder applies
 * no init bytes and passes false. Both pass true as the last argument only from DecodeInitial.
 */
using System;

using Gardalor;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingSystem;
using Gardalor.Util;

internal class PrimaryFrameDecoder : FrameDecoderBase
{
    private static readonly FrameDecodingRule _initialDecodingRule;

    private static readonly FrameDecodingRule _partlyDecodingRule;

    /// <summary>
    /// Must hold the codec init bytes before any callback runs, because both callbacks compare the
    /// codec's SpecInitData with this field and reinitialize from it when they differ.
    /// </summary>
    public Byte[] ReferenceBytes;

    public override FrameTypes FrameType => FrameTypes.Video;

    public override FrameEncodingFormats EncodingFormat => FrameEncodingFormats.VC_I;

    public override Boolean IsAvailable => CanDecode(DefaultDecodingSettings.DefaultDecodings);

    /// <summary>
    /// Runs once per type, so every instance shares these rules. The Full rule lists
    /// DefaultDecodings in both arrays, and the partly rule lists none.
    /// </summary>
    static PrimaryFrameDecoder()
    {
        _initialDecodingRule = new FrameDecodingRule(
            FrameDecodings.Full,
            new [] { DefaultDecodingSettings.DefaultDecodings },
            new [] { DefaultDecodingSettings.DefaultDecodings });

        _partlyDecodingRule = new FrameDecodingRule(
            DefaultDecodingSettings.DefaultDecodings,
            new FrameDecodings[] { },
            new FrameDecodings[] { });
    }

    public PrimaryFrameDecoder(IReferencedBytes bytes) : base(bytes)
    {
        RegisterDecoding(
            _initialDecodingRule,
            new DecodeCallback(DecodeInitial));

        RegisterDecoding(
            _partlyDecodingRule,
            new DecodeCallback(DecodeNext));
    }

    public override DecodeStatus DecodePartly()
    {
        return Decode(DefaultDecodingSettings.DefaultDecodings);
    }

    private DecodeStatus DecodeInitial(DecoderBase frameMessage)
    {
        // The cast throws InvalidCastException if the message is not a VideoDecoderBase.
        VideoDecoderBase castFrameMessage = (VideoDecoderBase)frameMessage;

        ApplyReferenceBytes(castFrameMessage);
        // Both flags are true here; DecodeNext differs only in passing false as the last one.
        return DecodeFrame(castFrameMessage, true, true);
    }

    private DecodeStatus DecodeNext(DecoderBase frameMessage)
    {
        VideoDecoderBase castFrameMessage = (VideoDecoderBase)frameMessage;

        ApplyReferenceBytes(castFrameMessage);
        return DecodeFrame(castFrameMessage, true, false);
    }

    private void ApplyReferenceBytes(VideoDecoderBase castFrameMessage)
    {
        // This is the same check PartialFrameDecoder.ApplyReferenceBytes makes, except that the
        // bytes come from the ReferenceBytes field.
        if (!castFrameMessage.IsInitialized ||
            !EqualityHelper.AreBytesEquals(castFrameMessage.SpecInitData, ReferenceBytes))
        {
            castFrameMessage.Initialize(ReferenceBytes);
        }
    }
}

internal class SecondaryFrameDecoder : FrameDecoderBase
{
    private static readonly FrameDecodingRule _initialDecodingRule;

    private static readonly FrameDecodingRule _partlyDecodingRule;

    public override FrameTypes FrameType => FrameTypes.Video;

    public override FrameEncodingFormats EncodingFormat => FrameEncodingFormats.VC_II;

    public override Boolean IsAvailable => CanDecode(DefaultDecodingSettings.DefaultDecodings);

    static SecondaryFrameDecoder()
    {
        // These rules mirror PrimaryFrameDecoder's but are separate static instances owned by this
        // type.
        _initialDecodingRule = new FrameDecodingRule(
            FrameDecodings.Full,
            new [] { DefaultDecodingSettings.DefaultDecodings },
            new[] { DefaultDecodingSettings.DefaultDecodings });

        _partlyDecodingRule = new FrameDecodingRule(
            DefaultDecodingSettings.DefaultDecodings,
            new FrameDecodings[] { },
            new FrameDecodings[] { });
    }

    public SecondaryFrameDecoder(IReferencedBytes bytes) : base(bytes)
    {
        RegisterDecoding(
            _initialDecodingRule,
            new DecodeCallback(DecodeInitial));

        RegisterDecoding(
            _partlyDecodingRule,
            new DecodeCallback(DecodeNext));
    }

    public override DecodeStatus DecodePartly()
    {
        return Decode(DefaultDecodingSettings.DefaultDecodings);
    }

    private DecodeStatus DecodeInitial(DecoderBase frameMessage)
    {
        VideoDecoderBase castFrameMessage = (VideoDecoderBase)frameMessage;

        // Unlike PrimaryFrameDecoder, no init bytes are applied before decoding, and the second
        // argument is false.
        return DecodeFrame(
            castFrameMessage,
            false,
            true);
    }

    private DecodeStatus DecodeNext(DecoderBase frameMessage)
    {
        VideoDecoderBase castFrameMessage = (VideoDecoderBase)frameMessage;

        return DecodeFrame(
            castFrameMessage,
            false,
            false);
    }
}
