/*
 * Represents an MP3 sound frame, and all instances share one decoding route built once in the
 * static constructor. Decoding casts the given session to MPEGAudioDecoder and stores the decoded
 * bytes, sample rate, bit depth and channel count in the base class fields.
 */
using System;
using Gardalor;
using QuabeTec.DecodingSystem;
using Gardalor.Sound;

class MpegSoundFrame : SoundFrame
{
    private static readonly DecodingRoute _decodingRoute;


    static MpegSoundFrame()
    {
        // Both decoding lists are empty, so the route holds only DecodingBase.BaseDecoding.
        var firstDecodings = new FrameDecodings[] {};
        var secondDecodings = new FrameDecodings[] {};

        _decodingRoute =
            new DecodingRoute(
                DecodingBase.BaseDecoding,
                firstDecodings,
                secondDecodings
            );
    }


    public MpegSoundFrame(IReferencedBytes referencedBytes)
        : base(referencedBytes)
    {
        SetDecodingRoute(
            _decodingRoute,
            new DecoderPredicate(DecodeWith)
        );
    }


    public override FrameEncodingFormats EncodingFormat
    {
        get { return FrameEncodingFormats.Mp3; }
    }


    private Boolean DecodeWith(DecoderSession sd)
    {
        // The cast throws InvalidCastException if the route hands over a session of another type.
        var decoder = (MPEGAudioDecoder)sd;

        return decoder.Decode(
            CompressedBytes,
            out DecodedBytes,
            out samplesRate,
            out bitsPerSample,
            out channels
        );
    }
}
