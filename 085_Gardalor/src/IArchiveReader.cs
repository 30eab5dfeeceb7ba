/*
 * Contract for a disposable searcher that seeks records by time and exposes its current file.
 */
using Gardalor.NewArchive;
using System;

internal interface IArchiveSearcher : IDisposable
{
	FileAccessEvent CurrentFile
	{
		get;
	}

	IDataWriter SeekRecord(DateTime time, SearchTypes searchType, bool exact);

	FolderSnapshot GetFileLinks();
}
