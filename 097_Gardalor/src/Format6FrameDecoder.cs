/*
 * Format-6 decoder built on RealTimeFrameBase. Its single predicate, registered on a full route
 * and a Partly route, requires an ExtendableDecoderBase session, applies PayloadBytes and then
 * loads with the flag true.
 */
using Gardalor;

internal class Format6FrameDecoder : RealTimeFrameBase
{
	private static readonly DecodingRoute fullDecodingRoute;
	private static readonly DecodingRoute partlyDecodingRoute;

	public byte[] PayloadBytes;

	public override FrameEncodingFormats EncodingFormat => (FrameEncodingFormats)6;

	static Format6FrameDecoder()
	{
		// The full route starts from DecodingBase.BaseDecoding rather than the Full value used by
		// the referenced-bytes decoders, and lists Partly in both arrays.
		fullDecodingRoute = new DecodingRoute(DecodingBase.BaseDecoding, new QuabeTec.DecodingSystem.FrameDecodings[1]
		{
			QuabeTec.DecodingSystem.FrameDecodings.Partly
		}, new QuabeTec.DecodingSystem.FrameDecodings[1]
		{
			QuabeTec.DecodingSystem.FrameDecodings.Partly
		});
		partlyDecodingRoute = new DecodingRoute(QuabeTec.DecodingSystem.FrameDecodings.Partly, new QuabeTec.DecodingSystem.FrameDecodings[0], new QuabeTec.DecodingSystem.FrameDecodings[0]);
	}

	public Format6FrameDecoder(IReferencedBytes r_bytes)
		: base(r_bytes)
	{
		RegisterDecoder(fullDecodingRoute, new DecoderPredicate(TryDecodeWith));
		RegisterDecoder(partlyDecodingRoute, new DecoderPredicate(TryDecodeWith));
	}

	private bool TryDecodeWith(DecoderSession fd)
	{
		// The pattern test casts the session and rejects null, so a missing or wrongly typed
		// session returns false.
		if (!(fd is ExtendableDecoderBase decoder))
		{
			return false;
		}
		// Payload bytes go in before TryLoadFrame, the same order as in the format-26 decoder.
		ApplyRequestBytes(decoder, PayloadBytes);
		return TryLoadFrame(decoder, true);
	}
}
