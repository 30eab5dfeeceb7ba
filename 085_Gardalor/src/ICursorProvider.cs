/// <summary>
/// Hands out a SemaphoreLease, with or without an int timeout.
/// </summary>
internal interface ICursorProvider
{
    SemaphoreLease GetCursor();
    SemaphoreLease GetCursor(int timeout);
}
