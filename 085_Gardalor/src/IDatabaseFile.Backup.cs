/// <summary>
/// A database file as the restore step sees it: its path, whether it is there, and the steps that
/// mark it damaged (IsLocked), put the restored copy in place (IsReadOnly) and delete the damaged
/// copy (IsTrackingEnabled) or the file itself (IsBackupEnabled).
/// </summary>
internal interface IDatabaseFile
{
	string FilePath { get; }

	bool OriginalExists { get; }

	bool IsLocked();

	bool IsReadOnly();

	bool IsTrackingEnabled(int timeout = 0);

	bool IsBackupEnabled(int timeout = 0);
}
