/*
 * Wraps IMA-encoded audio as a sound frame. Full decoding hands the source bytes to an IMADecoder
 * and stores the result as the decoded item, and the factory reads BitOrder when it builds that
 * decoder's IMAFormat.
 */
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingSystem;
using Gardalor.Frames.Sound;

namespace Gardalor.Sound
{
	internal class IMAFrame : SoundFrame
	{
		/// <summary>
		/// Built once in the static constructor, with no required or optional decodings, and shared
		/// by every instance.
		/// </summary>
		private static FrameDecodingRule fullDecDef;
		static IMAFrame()
		{
			FrameDecodings[] requiredDecodings = new FrameDecodings[0];
			FrameDecodings[] optionalDecodings = new FrameDecodings[0];
			IMAFrame.fullDecDef = new FrameDecodingRule(KnownFrameDecodings.BmpFrameDecoding, requiredDecodings, optionalDecodings);
		}
		public IMAFrame(IReferencedBytes undecodedData) : base(undecodedData)
		{
			RegisterDecoding(IMAFrame.fullDecDef, new DecodeCallback(this.FullDecodeRoutine));
		}
		/// <summary>
		/// The bitrate given to the base is samplesrate * bitspersample * channels / 4; for
		/// example, 8000 * 4 * 1 / 4 = 8000.
		/// </summary>
		public IMAFrame(IReferencedBytes undecodedData, int samplesrate, int bitspersample, int channels, GBitOrder bitOrder) : base(undecodedData, samplesrate, bitspersample, channels, samplesrate * bitspersample * channels / 4)
		{
			RegisterDecoding(IMAFrame.fullDecDef, new DecodeCallback(this.FullDecodeRoutine));
			this.BitOrder = bitOrder;
		}
		public override FrameEncodingFormats EncodingFormat
		{
			get
			{
				return FrameEncodingFormats.IMA;
			}
		}
		/// <summary>
		/// The decoder must be an IMADecoder or the cast throws.
		/// </summary>
		private DecodeStatus FullDecodeRoutine(DecoderBase decoder)
		{
			IMADecoder imaDecoder = (IMADecoder)decoder;
			if (!imaDecoder.Decode(this.SourceBytes, out this.acquiredItem))
			{
				return DecodeStatus.Fail;
			}
			return DecodeStatus.Success;
		}
		public GBitOrder BitOrder
		{
			get;
			set;
		}
	}
}
