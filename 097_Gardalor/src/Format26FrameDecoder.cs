/*
 * Registers one predicate for both the Full and the Partly decoding route of a format-26
 * referenced-bytes frame. The predicate applies PayloadBytes to the session, then loads the frame
 * with the flag true.
 */
using Gardalor;

internal class Format26FrameDecoder : ReferencedBytesDecoder
{
	/// <summary>
	/// The full route lists Partly in both of its arrays, while the Partly route lists nothing.
	/// </summary>
	private static readonly DecodingRoute fullDecodingRoute;
	private static readonly DecodingRoute partlyDecodingRoute;

	public byte[] PayloadBytes;

	public override FrameEncodingFormats EncodingFormat => (FrameEncodingFormats)26;

	static Format26FrameDecoder()
	{
		fullDecodingRoute = new DecodingRoute(QuabeTec.DecodingSystem.FrameDecodings.Full, new QuabeTec.DecodingSystem.FrameDecodings[1]
		{
			QuabeTec.DecodingSystem.FrameDecodings.Partly
		}, new QuabeTec.DecodingSystem.FrameDecodings[1]
		{
			QuabeTec.DecodingSystem.FrameDecodings.Partly
		});
		partlyDecodingRoute = new DecodingRoute(QuabeTec.DecodingSystem.FrameDecodings.Partly, new QuabeTec.DecodingSystem.FrameDecodings[0], new QuabeTec.DecodingSystem.FrameDecodings[0]);
	}

	public Format26FrameDecoder(IReferencedBytes r_bytes)
		: base(r_bytes)
	{
		// Both routes share TryDecodeWith, so full and partial requests run the same work.
		RegisterDecoder(fullDecodingRoute, new DecoderPredicate(TryDecodeWith));
		RegisterDecoder(partlyDecodingRoute, new DecoderPredicate(TryDecodeWith));
	}

	private bool TryDecodeWith(DecoderSession fd)
	{
		DecoderBase decoder = fd as DecoderBase;
		// A session that is not a DecoderBase makes the predicate fail rather than throw.
		if (decoder == null)
		{
			return false;
		}
		// The public PayloadBytes must already hold the payload here, because it is applied before
		// the load.
		ApplyRequestBytes(decoder, PayloadBytes);
		return TryLoadFrame(decoder, true);
	}
}
