/*
 * Picks a reader from the source: exactly one of an archive source or a raw source must be set, or
 * ArchiveException is thrown. An archive source gives ArchiveFrameReader; a raw source gives
 * PositionFrameReader, which is not passed the flag or archive type.
 */
using System;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.NewArchive;

public class ArchiveReaderFactory
{
	public static ArchiveFrameReader2 CreateReader
		( ReaderSource source
		, FrameTypes frameType, Guid id, FrameLink frameLink, bool flag
		, ArchiveTypes archiveType
		, SearchTypes searchType
		)
	{
		if (!source.HasArchiveSource && !source.HasRawSource)
		{
			throw new ArchiveException("Нет источника архива.");
		}
		if (source.HasArchiveSource && source.HasRawSource)
		{
			throw new ArchiveException("Заданы оба источника архива: обычный архив и архив из mcm файла.");
		}
		if (source.HasArchiveSource)
		{
			return new ArchiveFrameReader(frameType, id, frameLink, flag, archiveType, searchType);
		}
		return new PositionFrameReader(frameType, id, frameLink, searchType);
	}
}
