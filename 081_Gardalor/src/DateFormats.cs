/// <summary>
/// The text forms of times the server's answers carry: an event's time in the HTTP API's event JSON.
/// </summary>
public static class DateFormats
{
    public const string DateTimeFormat = "dd.MM.yyyy HH:mm:ss.fff";
}
