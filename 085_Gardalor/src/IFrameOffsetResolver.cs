/// <summary>
/// Contract mapping a frame key within a segment to a long offset.
/// </summary>
interface IFrameOffsetResolver
{
	long ResolveOffset(FrameKey key, FrameSegment segment);
}
