using System;
using Gardalor.NewArchive;
using StorageDescription = ArchiveMediaDescriptionKey; // the thinning layer key of a stream under its built name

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
