/*
 * Sound frame holding MPEG audio bytes that registers one decoding callback. The callback casts
 * the decoder to MPEGAudioDecoder and fills the sample item, sample rate, bit depth and channel
 * count from SourceBytes.
 */
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingSystem;
using Gardalor.Sound;

class MpegAudioFrame : SoundFrame
{
	/// <summary>
	/// Built once in the static constructor and shared by all instances; it lists no forward or
	/// backward decodings.
	/// </summary>
	private static readonly FrameDecodingRule _decodingRule;

	static MpegAudioFrame()
	{
		var forwardDecodings = new FrameDecodings[0];
		var backwardDecodings = new FrameDecodings[0];
		_decodingRule = new FrameDecodingRule(KnownFrameDecodings.BmpFrameDecoding, forwardDecodings, backwardDecodings);
	}

	public MpegAudioFrame(IReferencedBytes bytes) : base(bytes)
	{
		RegisterDecoding(_decodingRule, new DecodeCallback(DecodeMethod));
	}

	public override FrameEncodingFormats EncodingFormat
	{
		get { return FrameEncodingFormats.MpegAudio; }
	}

	/// <summary>
	/// A decoder that is not an MPEGAudioDecoder makes the cast throw instead of returning Fail.
	/// </summary>
	DecodeStatus DecodeMethod(DecoderBase decoder)
	{
		if (!((MPEGAudioDecoder)decoder).Decode(SourceBytes, out acquiredItem, out samplesRate, out bitsPerSample, out channels))
			return DecodeStatus.Fail;
		return DecodeStatus.Success;
	}
}
