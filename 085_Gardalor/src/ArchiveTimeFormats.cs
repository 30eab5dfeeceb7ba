/// <summary>
/// The time formats of the archive's log lines: AdminConsole the one its administrators read, SqlTimePattern the
/// one of SQL time literals.
/// </summary>
public static class ArchiveTimeFormats
{
    public const string AdminConsole = "dd.MM.yyyy HH:mm:ss.fff";

    public const string SqlTimePattern = "yyyy-MM-dd HH:mm:ss.fff";
}
