using System;
using Gardalor.NewArchive;

/// <summary>
/// Pairs an archive layer with the earliest date in its index.
/// </summary>
internal class ArchiveLayerEntry
{
    public readonly StorageDescription Segment;
    public readonly DateTime Timestamp;

    public ArchiveLayerEntry(StorageDescription storage, DateTime dateTime)
    {
        Segment = storage;
        Timestamp = dateTime;
    }
}
