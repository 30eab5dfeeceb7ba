/// <summary>
/// A frame an IFrameOffsetResolver resolves; its callers only name it.
/// </summary>
internal class FrameKey
{
}
