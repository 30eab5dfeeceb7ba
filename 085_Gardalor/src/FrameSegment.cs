/// <summary>
/// A stretch of frames an IFrameOffsetResolver resolves in; its callers only name it.
/// </summary>
internal class FrameSegment
{
}
