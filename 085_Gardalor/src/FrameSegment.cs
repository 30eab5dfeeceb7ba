/// <summary>
/// A stretch of frames an IFrameOffsetResolver resolves in; written from its callers, which name it only.
/// </summary>
internal class FrameSegment
{
}
