/// <summary>
/// Contract for database files: backup, restore, unlock and fixate, each taking a millisecond
/// timeout that defaults to 0, plus checks on backup need, restore completeness and restorability,
/// reset, finishing a restore and resolving paths.
/// </summary>
internal interface IDbFileManager
{
	void BackupFile(DatabaseFile dbFile, int timeoutMs = 0);

	void RestoreFile(DatabaseFile dbFile, int timeoutMs = 0);

	void UnlockFile(DatabaseFile dbFile, int timeoutMs = 0);

	void FixateFile(DatabaseFile dbFile, int timeoutMs = 0);

	bool IsBackupNeeded(DatabaseFile dbFile);

	bool IsRestoredFileComplete(DatabaseFile dbFile);

	void ResetFile(DatabaseFile dbFile);

	bool FinalizeFileRestore(DatabaseFile dbFile);

	bool TryResolvePath(string path, out string resolvedPath);

	bool IsFileRestorable(DatabaseFile dbFile);

	bool HasValidBackup(DatabaseFile dbFile);
}
