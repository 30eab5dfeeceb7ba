/// <summary>
/// A chunk read from an archive file with the chunks it depends on, oldest first (none for a key frame). ChunkHelpers
/// fills both from a read block (RecordSnapshot.ToData).
/// </summary>
internal class MediaChunkWithDependencies
{
    public ChunkData Chunk;

    public ChunkData[] Dependencies;
}
