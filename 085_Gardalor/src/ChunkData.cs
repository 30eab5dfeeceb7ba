/// <summary>
/// A chunk read from an archive file with the position of its record (RecordSnapshot.ToData).
/// </summary>
internal class ChunkData
{
    public Gardalor.NewArchive.MediaChunk Key;
    public FileRecordHeader Record;
}
