/*
 * Declares two checks on an archive chunk reference: whether its record is valid, and whether it
 * is archived.
 */
using System;
using Gardalor.NewArchive;

internal interface IRecordValidator
{
	Boolean IsRecordValid(ArchiveChunkRef chunk);
	Boolean IsRecordArchived(ArchiveChunkRef chunk);
}
