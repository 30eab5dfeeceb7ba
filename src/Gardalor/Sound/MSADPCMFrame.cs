/*
 * Wraps MSADPCM audio as a sound frame. Full decoding passes the frame's sample rate, channel
 * count and source bytes to an MSADPCMDecoder and stores the decoded bytes as the acquired item.
 */
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingSystem;

namespace Gardalor.Sound
{
	internal class MSADPCMFrame : SoundFrame
	{
		private static FrameDecodingRule fullDecDef;
		static MSADPCMFrame()
		{
			FrameDecodings[] requiredDecodings = new FrameDecodings[0];
			FrameDecodings[] optionalDecodings = new FrameDecodings[0];
			MSADPCMFrame.fullDecDef = new FrameDecodingRule(KnownFrameDecodings.BmpFrameDecoding, requiredDecodings, optionalDecodings);
		}
		/// <summary>
		/// This constructor leaves the sample rate at zero, which is not a key in the decoder's
		/// block-size table, so full decoding of such a frame returns Fail.
		/// </summary>
		public MSADPCMFrame(IReferencedBytes undecodedData) : base(undecodedData)
		{
			RegisterDecoding(MSADPCMFrame.fullDecDef, new DecodeCallback(this.FullDecodeRoutine));
		}
		/// <summary>
		/// The bitrate given to the base is samplesrate * bitsPerSample * channels / 4; with the
		/// default 16 bits at 8000 Hz mono that is 32000.
		/// </summary>
		public MSADPCMFrame(IReferencedBytes undecodedData, int samplesrate, int channels, int bitsPerSample = 16) : base(undecodedData, samplesrate, bitsPerSample, channels, samplesrate * bitsPerSample * channels / 4)
		{
			RegisterDecoding(MSADPCMFrame.fullDecDef, new DecodeCallback(this.FullDecodeRoutine));
		}
		public override FrameEncodingFormats EncodingFormat
		{
			get
			{
				return FrameEncodingFormats.MSADPCM;
			}
		}
		private DecodeStatus FullDecodeRoutine(DecoderBase decoder)
		{
			MSADPCMDecoder msadpcmDecoder = (MSADPCMDecoder)decoder;
			if (!msadpcmDecoder.Decode(this.samplesRate, this.channels, this.SourceBytes, out this.acquiredItem))
			{
				return DecodeStatus.Fail;
			}
			return DecodeStatus.Success;
		}
	}
}
