/// <summary>
/// The file to open for a stream layer, handed by the drive writer (ChunksWriter, as ChunkInfo) through ISessionConverter
/// (SessionData) to the write base (ArchiveWriterBase2, as FileDetail), which makes the new file's ArchiveContext with
/// it: the layer's key and the time of the chunk the file starts with (the file's creation time, ArchiveBuilder).
/// </summary>
internal class ChannelOwner
{
    public FileKey Key { get; private set; }

    public System.DateTime Timestamp { get; private set; }

    public ChannelOwner(FileKey key, System.DateTime timestamp)
    {
        Key = key;
        Timestamp = timestamp;
    }
}
