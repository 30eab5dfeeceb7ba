/*
 * Represents raw PCM audio. Full decoding builds a byte array from the source bytes and, for
 * 16-bit samples marked LittleEndian, swaps the two bytes of every sample.
 */
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingSystem;
using Gardalor.Frames.Sound;
namespace Gardalor.Sound
{
	public class PCMFrame : SoundFrame
	{
		private static FrameDecodingRule fullDecDef;

		public GBitOrder BitOrder
		{
			get;
			set;
		}
		static PCMFrame()
		{
			FrameDecodings[] requiredDecodings = new FrameDecodings[0];
			FrameDecodings[] optionalDecodings = new FrameDecodings[0];
			PCMFrame.fullDecDef = new FrameDecodingRule(KnownFrameDecodings.BmpFrameDecoding, requiredDecodings, optionalDecodings);
		}
		public PCMFrame(IReferencedBytes undecodedData) : base(undecodedData)
		{
			RegisterDecoding(PCMFrame.fullDecDef, new DecodeCallback(this.FullDecodeRoutine));
		}
		/// <summary>
		/// The bitrate given to the base is rate * bits * channels; for example, 8000 * 16 * 1 =
		/// 128000.
		/// </summary>
		public PCMFrame(IReferencedBytes undecodedData, int rate, int bits, int channels, GBitOrder bitOrder) : base(undecodedData, rate, bits, channels, rate * bits * channels)
		{
			this.BitOrder = bitOrder;
			RegisterDecoding(PCMFrame.fullDecDef, new DecodeCallback(this.FullDecodeRoutine));
		}
		public override FrameEncodingFormats EncodingFormat
		{
			get
			{
				return FrameEncodingFormats.PCM;
			}
		}
		/// <summary>
		/// Always returns Success. Frames built with the one-argument constructor keep
		/// bitsPerSample at 0, so their bytes are never swapped.
		/// </summary>
		private DecodeStatus FullDecodeRoutine(DecoderBase decoder)
		{
			this.acquiredItem = ByteArrayFactory.CreateFrom(this.SourceBytes);
			if (this.BitOrder == GBitOrder.LittleEndian && 16 == base.bitsPerSample)
			{
				PCMFrame.ConvertSamplesToLittleEndianFormat((byte[])this.acquiredItem);
			}
			return DecodeStatus.Success;
		}
		/// <summary>
		/// Swaps each adjacent byte pair in place, and an odd trailing byte is left as it is: with
		/// 5 bytes, pairs 0-1 and 2-3 are swapped and byte 4 stays.
		/// </summary>
		public static void ConvertSamplesToLittleEndianFormat(byte[] bytes)
		{
			for (int i = 0; i <= bytes.Length - 2; i += 2)
			{
				byte b = bytes[i];
				bytes[i] = bytes[i + 1];
				bytes[i + 1] = b;
			}
		}
	}
}
