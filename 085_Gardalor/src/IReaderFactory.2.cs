/*
 * Declares creating archive searchers by time and search type, for a given file, or for the file
 * after or before one.
 */
using System;
using Gardalor.NewArchive;

internal interface IReaderFactory
{
	IArchiveSearcher TryCreateReader(DateTime dateTime, SearchTypes searchType);

	IArchiveSearcher TryCreateReader(ArchiveFile file);

	IArchiveSearcher TryCreateNextReader(ArchiveFile file);

	IArchiveSearcher TryCreatePrevReader(ArchiveFile file);
}
