/*
 * Works like the format-26 decoder for format number 27, but has no payload field: both routes
 * call one predicate that loads the frame from a DecoderBase session with the flag false.
 */
using Gardalor;

internal class Format27FrameDecoder : ReferencedBytesDecoder
{
	/// <summary>
	/// The full route names Partly in both arrays, and the Partly route has empty arrays.
	/// </summary>
	private static readonly DecodingRoute fullDecodingRoute;
	private static readonly DecodingRoute partlyDecodingRoute;

	public override FrameEncodingFormats EncodingFormat => (FrameEncodingFormats)27;

	static Format27FrameDecoder()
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

	public Format27FrameDecoder(IReferencedBytes r_bytes)
		: base(r_bytes)
	{
		// One predicate serves both routes, so the requested level does not change how decoding
		// runs.
		RegisterDecoder(fullDecodingRoute, new DecoderPredicate(TryDecodeWith));
		RegisterDecoder(partlyDecodingRoute, new DecoderPredicate(TryDecodeWith));
	}

	private bool TryDecodeWith(DecoderSession fd)
	{
		DecoderBase decoder = fd as DecoderBase;
		// Sessions of any other type return false instead of throwing.
		if (decoder == null)
		{
			return false;
		}
		// Passes false where the format-26 decoder passes true after it applies its payload.
		return TryLoadFrame(decoder, false);
	}
}
