/// <summary>
/// Holds fixed file and folder name strings as compile-time constants, with the header extension
/// kept without a leading dot.
/// </summary>
internal static class ArchiveFileNames
{
    internal const string HeaderExtension = "hdr";
    internal const string CopyHeaderFileName = "copy.hdr";
    internal const string Database3FileName = "db3";
    internal const string Database3JournalFileName = "db3 - journal";
    internal const string ReplicationFolderName = "replication";
}
