/// <summary>
/// The key of a chunk read from an archive file (RecordSnapshot.Key): the chunk itself, read from the record's data.
/// Written from its callers (issue 25).
/// </summary>
internal class ChunkKey
{
    public Gardalor.NewArchive.MediaChunk KeyData;
}
