/*
 * Declares contracts for archive file neighbours and links. Finders locate the next or previous
 * file, and a store adds, removes, resizes and orders files and reports a file time per drive.
 * IFileLinkLoader produces a FileLink for a file, and IFileLinkUpdater attaches one to a file.
 */
using System;
using Gardalor.NewArchive;

internal interface INeighborFileFinder
{
	ArchiveFile TryFindNextFile(ArchiveFile file);
	ArchiveFile TryFindPrevFile(ArchiveFile file);
}
internal interface IArchiveFileStore
{
	void AddFile(ArchiveFile file);
	void RemoveFile(ArchiveFile file);
	ArchiveFile FindNextFile(ArchiveFile file);
	ArchiveFile FindPreviousFile(ArchiveFile file);
    Boolean ContainsFile(ArchiveFile file);
	void SetFileSize(ArchiveFile file, Int64 size);
	Boolean TryGetFileTime(Guid driveId, out DateTime time);
}
internal interface IFileLinkLoader
{
    FileLink LoadFileLinks(ArchiveFile file);
}

/// <summary>
/// A callback that takes no arguments and returns nothing.
/// </summary>
public delegate void ArchiveCallback();
internal interface IFileLinkUpdater
{
    void AttachLinks(ArchiveFile file, FileLink links);
}
