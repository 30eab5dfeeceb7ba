internal static class ArchiveFileExtensions
{
    /// <summary>
    /// Extensions and folder names used to build archive file names; changing them breaks finding
    /// files already on disk.
    /// </summary>
    internal const string HeaderFileName = "hdr";
    internal const string CopiedHeaderFileName = "copy.hdr";
    internal const string Database3FileName = "db3";
    internal const string Database3JournalFileName = "db3 - journal";
    internal const string ReplicationFolderName = "replication";
}

/// <summary>
/// Despite the class name, both values below are documented as sizes, not times.
/// </summary>
internal static class TimingConstants
{
    /// <summary>
    /// При проверке на достаточность свободного места в архиве, запас в размере 30Гб
    /// </summary>
    public const double FreeSpaceReserve = 30000.0;
    /// <summary>
    /// При удалении данных освобождаем не менее чем 5Гб
    /// </summary>
    public const double SecondaryIntervalMs = 5000.0;
}
