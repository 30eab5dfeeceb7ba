/*
 * Declares contracts only, with no behavior of their own. A pending-file queue holds archive
 * indexes. A catalog lists, looks up, resizes, updates and removes archive files per drive, and
 * steps from a file to its next or previous neighbour. A navigator offers the same neighbour steps
 * along with cache clearing, requeueing and age in days.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.NewArchive;
using Archive;

internal interface IPendingFileQueue
{
	void Enqueue(ArchiveIndex index);
	/// <summary>
	/// Try pattern: the Boolean result tells whether an index was taken, and the out list of
	/// remaining indexes is returned alongside it.
	/// </summary>
	Boolean TryDequeue(out ArchiveIndex index, out System.Collections.Generic.List<ArchiveIndex> remaining);
	void Requeue(ArchiveIndex index);
}

/// <summary>
/// Класс, оторый позволяет читать файлы в обе стороны
/// </summary>
internal interface IArchiveCatalog
{
	ArchiveFile GetDriveFile(ArchiveDriveRef drive);
    System.Collections.Generic.List<ArchiveFile> ListFilesInFolders(Int64 folderId, System.Collections.Generic.List<IArchiveReader> readers);
	void RemoveFile(ArchiveFile file);
	void UpdateFile(ArchiveFile file);
	void SetFileSize(ArchiveFile file, Int64 size);
	/// <summary>
	/// Lookup by time takes a SearchTypes value, which selects how a file is matched to the given
	/// time.
	/// </summary>
	ArchiveFile FindFileByTime(ArchiveDriveRef drive, DateTime time, SearchTypes searchType);
	ArchiveFile GetNextFile(ArchiveFile file);
	ArchiveFile GetPreviousFile(ArchiveFile file);
    System.Collections.Generic.IEnumerable<DriveEntry> GetDriveEntries();
    System.Collections.Generic.List<ArchiveFile> ListAllFiles();
	System.Collections.Generic.List<RecordFragment> GetRecordFragments(ArchiveDriveRef drive, DateTime time);
	System.Collections.Generic.List<ArchiveDateTimeInterval> GetTimeIntervals(ArchiveDriveRef drive, DateTime start, DateTime end);
    void Refresh();
	void ClearDrive(ArchiveDriveRef drive);
	Boolean TryGetFileTime(Guid driveId, out DateTime time);
	Boolean TryGetLastArchiveTime(ArchiveDriveRef drive, out DateTime time);
}

internal interface IArchiveFileNavigator
{
	ArchiveFile FindNextFile(ArchiveFile file);
	ArchiveFile FindPreviousFile(ArchiveFile file);
	void UpdateFile(ArchiveFile file);
	void ClearCache();
	void Requeue(ArchiveFile file);
	Double GetAgeInDays(DateTime time);
	void SetFileSize(ArchiveFile file, Int64 size);
	Boolean TryGetFileTime(Guid driveId, out DateTime time);
}
