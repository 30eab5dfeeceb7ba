using Gardalor.NewArchive;
using System;

/// <summary>
/// Each method begins with Try, so a caller should expect no reader when nothing matches.
/// </summary>
internal interface IArchiveReaderFactory
{
	IArchiveReader TryCreateReader(DateTime dateTime, SearchTypes searchType);
	IArchiveReader TryCreateReader(FileAccessEvent file);
	IArchiveReader TryCreateNextReader(FileAccessEvent file);
	IArchiveReader TryCreatePrevReader(FileAccessEvent file);
}
