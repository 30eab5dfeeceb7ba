/// <summary>
/// The key of a chunk read from an archive file (RecordSnapshot.Key): the chunk itself, read from the record's data.
/// Written from its callers.
/// </summary>
internal class ChunkKey
{
    public Gardalor.NewArchive.MediaChunk KeyData;

    /// <summary>The record header's checksum, as ArchiveFileReader hands it with the chunk.</summary>
    public int ChunkIndex;

    public ChunkKey()
    {
    }

    public ChunkKey(Gardalor.NewArchive.MediaChunk keyData)
    {
        KeyData = keyData;
    }
}
