/*
 * Catalog of archive files: adding, removing and clearing them, walking to a parent or next
 * sibling, setting sizes, and mapping times to values.
 */
using Gardalor.Config;
using System;

internal interface IFileCatalog
{
	FileAccessEvent GetParent(FileAccessEvent file);

	FileAccessEvent GetNextSibling(FileAccessEvent file);

	void RemoveFile(FileAccessEvent file);

	void ClearFiles();

	void AddFile(FileAccessEvent file);

	double GetTimeValue(DateTime time);

	void SetFileSize(FileAccessEvent file, long size);

	bool TryGetFileTime(Guid id, out DateTime time);
}
