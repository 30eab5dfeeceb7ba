/// <summary>
/// A frame cursor's place (IFrameCursor); its callers only name it.
/// </summary>
internal class CursorPosition
{
}
