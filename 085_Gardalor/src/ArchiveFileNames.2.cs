/// <summary>
/// Holds fixed string constants for the names of archive files and the replication folder.
/// </summary>
internal static class ArchiveFileNames
{
	internal const string HeaderFileName = "hdr";

	internal const string HeaderCopyFileName = "copy.hdr";

	internal const string DatabaseFileName = "db3";

	internal const string JournalFileName = "db3 - journal";

	internal const string ReplicationFolderName = "replication";
}
