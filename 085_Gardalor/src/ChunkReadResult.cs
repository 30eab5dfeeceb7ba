using Gardalor.NewArchive;

/// <summary>
/// Chunks read by a chain read and the status of that read.
/// </summary>
internal class ChunkReadResult
{
    public ChunkEntry[] Chunks;
    public FileReadingStatuses Status;
}
