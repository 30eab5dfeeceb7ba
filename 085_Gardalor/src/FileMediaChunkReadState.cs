/*
 * A mutable holder for a media chunk and its index, read by the header factory.
 */
using Gardalor.NewArchive;
internal class FileMediaChunkReadState
{
    public MediaChunk Chunk;
    public int ChunkIndex;

    public FileMediaChunkReadState() {}

    public FileMediaChunkReadState(MediaChunk chunk)
    {
        this.Chunk = chunk;
    }
}
