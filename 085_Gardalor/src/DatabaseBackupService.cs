/*
 * Declares a public manager contract that backs up, restores, unlocks, fixates, releases and
 * checks database files, along with the IDbFile contract for opening, locking, flushing and
 * inspecting one file. Two task-name constants are declared as well.
 */
using System;
using System.Collections.Generic;

public interface IDbFileManager
{
	/// <summary>
	/// Every timeout parameter here and in IDbFile defaults to 0, so callers may omit it.
	/// </summary>
	void BackupFile(IDbFile dbFile, int timeoutMs = 0);
	void RestoreFile(IDbFile dbFile, int timeoutMs = 0);
	void UnlockFile(IDbFile dbFile, int timeoutMs = 0);
	void FixateFile(IDbFile dbFile, int timeoutMs = 0);
	bool IsFileLocked(IDbFile dbFile);
	bool IsFileReadable(IDbFile dbFile);
	void ReleaseFile(IDbFile dbFile);
	bool FinalizeFileRestore(IDbFile dbFile);
	string ResolveFileName(string fileName);
	bool IsFileValid(IDbFile dbFile);
	bool IsFileOpen(IDbFile dbFile);
}

public interface IDbFile
{
	bool IsOpen();
	/// <summary>
	/// The open, close, lock, unlock and flush operations report their outcome as a bool rather
	/// than by throwing.
	/// </summary>
	bool TryOpen(int timeoutMs = 0);
	bool TryClose(int timeoutMs = 0);
	bool TryLockFile(int timeoutMs = 0);
	bool TryUnlockFile(int timeoutMs = 0);
	bool TryFlush(int timeoutMs = 0);
	string GetPath();
	List<string> GetFileNames();
	int GetPageCount();
	int GetRevision();
	DateTime GetLastModified();
	long GetSize();
	string GetChecksum();
	long GetFreeSpace();
	bool IsClosed();
	bool IsCorrupted();
}

internal static class BackupTaskNames
{
	public const string BackupTaskName = "DatabaseBackup";
	public const string DeleteBackupTaskName = "DatabaseBackup_Delete";
}
