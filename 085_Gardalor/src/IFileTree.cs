/*
 * A tree of archive files with attach and add, parent and next-sibling lookups, membership tests,
 * sizes, and file times by id.
 */
using System;

internal interface IFileTree
{
	void AttachFile(FileAccessEvent file);

	void AddFile(FileAccessEvent file);

	FileAccessEvent GetParent(FileAccessEvent file);

	FileAccessEvent GetNextSibling(FileAccessEvent file);

	bool HasFile(FileAccessEvent file);

	void SetFileSize(FileAccessEvent file, long size);

	bool TryGetFileTime(Guid id, out DateTime time);
}
