/// <summary>
/// Maintains database files through backup, restore, lock and fixate operations. A timeoutMs of 0
/// is the default when no timeout is given.
/// </summary>
public interface IDbFileManager
{
	void BackupFile(DbFile dbFile, int timeoutMs = 0);

	void RestoreFile(DbFile dbFile, int timeoutMs = 0);

	void UnlockFile(DbFile dbFile, int timeoutMs = 0);

	void FixateFile(DbFile dbFile, int timeoutMs = 0);

	bool IsBackupNeeded(DbFile dbFile);

	bool IsFileLocked(DbFile dbFile);

	void ResetFile(DbFile dbFile);

	bool FinalizeFileRestore(DbFile dbFile);

	bool TryResolvePath(string path, out string resolvedPath);

	bool IsFileRestorable(DbFile dbFile);

	bool HasValidBackup(DbFile dbFile);
}
