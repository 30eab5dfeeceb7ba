using Gardalor.NewArchive;
using ChunkEntry = RecordBatch; // a block read: its head chunk and the chunks it depends on

/// <summary>
/// Chunks read by a chain read and the status of that read.
/// </summary>
internal class ChunkReadResult
{
    public ChunkEntry[] Chunks;
    public FileReadingStatuses Status;
}
