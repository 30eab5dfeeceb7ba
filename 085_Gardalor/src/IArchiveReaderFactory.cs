/*
 * Creates an IArchiveSearcher for a time and search type, for a given file, or for the file
 * following or preceding one.
 */
using Gardalor.NewArchive;
using System;

internal interface IArchiveReaderFactory
{
	IArchiveSearcher TryCreateReader(DateTime dateTime, SearchTypes searchType);
	IArchiveSearcher TryCreateReader(FileAccessEvent file);
	IArchiveSearcher TryCreateNextReader(FileAccessEvent file);
	IArchiveSearcher TryCreatePrevReader(FileAccessEvent file);
}
