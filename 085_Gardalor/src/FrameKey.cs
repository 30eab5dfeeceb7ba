/// <summary>
/// A frame an IFrameOffsetResolver resolves; written from its callers, which name it only.
/// </summary>
internal class FrameKey
{
}
