/// <summary>
/// The text forms of times the server's answers carry: an event's time in the HTTP API's event JSON.
/// </summary>
public static class DateFormats
{
    public const string DateTimeFormat = "dd.MM.yyyy HH:mm:ss.fff";

    /// <summary>A time in UTC as ISO 8601 gives it (078's plate events' export).</summary>
    public const string IsoUtc = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";
}
