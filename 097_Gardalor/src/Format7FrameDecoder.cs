/*
 * Format-7 counterpart of the format-6 decoder with no payload field: both routes call one
 * predicate that loads an ExtendableDecoderBase session with the flag false.
 */
using Gardalor;

internal class Format7FrameDecoder : RealTimeFrameBase
{
	private static readonly DecodingRoute fullDecodingRoute;
	private static readonly DecodingRoute partlyDecodingRoute;

	public override FrameEncodingFormats EncodingFormat => (FrameEncodingFormats)7;

	static Format7FrameDecoder()
	{
		// The full route is keyed by DecodingBase.BaseDecoding and lists Partly twice, while the
		// Partly route lists none.
		fullDecodingRoute = new DecodingRoute(DecodingBase.BaseDecoding, new QuabeTec.DecodingSystem.FrameDecodings[1]
		{
			QuabeTec.DecodingSystem.FrameDecodings.Partly
		}, new QuabeTec.DecodingSystem.FrameDecodings[1]
		{
			QuabeTec.DecodingSystem.FrameDecodings.Partly
		});
		partlyDecodingRoute = new DecodingRoute(QuabeTec.DecodingSystem.FrameDecodings.Partly, new QuabeTec.DecodingSystem.FrameDecodings[0], new QuabeTec.DecodingSystem.FrameDecodings[0]);
	}

	public Format7FrameDecoder(IReferencedBytes r_bytes)
		: base(r_bytes)
	{
		// Because the same predicate is registered twice, a partial request does the same work as
		// a full one.
		RegisterDecoder(fullDecodingRoute, new DecoderPredicate(TryDecodeWith));
		RegisterDecoder(partlyDecodingRoute, new DecoderPredicate(TryDecodeWith));
	}

	private bool TryDecodeWith(DecoderSession fd)
	{
		ExtendableDecoderBase decoder = fd as ExtendableDecoderBase;
		// Sessions of other types make decoding fail with false.
		if (decoder == null)
		{
			return false;
		}
		return TryLoadFrame(decoder, false);
	}
}
