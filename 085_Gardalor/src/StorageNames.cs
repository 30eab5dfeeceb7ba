/// <summary>
/// Fixed names for the header, its copy, the database, the database journal and replication
/// entries.
/// </summary>
static class StorageNames
{
	internal const string HeaderFileName = "hdr";
	internal const string CopyHeaderFileName = "copy.hdr";

	internal const string DatabaseFileName = "db3";
	internal const string JournalFileName = "db3 - journal";

	internal const string ReplicationName = "replication";
}
