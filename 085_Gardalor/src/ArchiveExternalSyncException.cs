using System;

/// <summary>
/// A failure of external archive synchronization (replication).
/// </summary>
class ArchiveExternalSyncException : Exception
{
	public ArchiveExternalSyncException(string message)
		: base(message)
	{
	}

	public ArchiveExternalSyncException(string message, Exception innerException)
		: base(message, innerException)
	{
	}
}
