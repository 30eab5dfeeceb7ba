/*
 * Forwards the referenced bytes to LoadableFrameBase and adds nothing else.
 */
using Gardalor;

internal abstract class ReferencedBytesDecoder : LoadableFrameBase
{
	protected ReferencedBytesDecoder(IReferencedBytes r_bytes)
		: base(r_bytes)
	{
	}
}
