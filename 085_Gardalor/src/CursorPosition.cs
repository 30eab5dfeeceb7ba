/// <summary>
/// A frame cursor's place (IFrameCursor); written from its callers, which name it only.
/// </summary>
internal class CursorPosition
{
}
