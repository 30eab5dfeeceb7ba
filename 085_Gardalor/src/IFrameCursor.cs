/// <summary>
/// Declares getting a cursor position, either without arguments or for an index.
/// </summary>
internal interface IFrameCursor
{
	CursorPosition GetCursor();

	CursorPosition GetCursor(int index);
}
