/*
 * Declares providers of the archive type and of chunk data, either current or by index.
 */
using System;
using Gardalor.NewArchive;

internal interface IArchiveTypeProvider
{
	ArchiveTypes GetArchiveType();
}
internal interface IChunkProvider
{
	ChunkData GetChunk();
	ChunkData GetChunkAt(Int32 index);
}
