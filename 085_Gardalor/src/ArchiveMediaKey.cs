using System;
using Gardalor.NewArchive;

/// <summary>
/// Names one media stream of the archive: the archive it is kept in, its kind of media and its source.
/// </summary>
public struct ArchiveMediaKey : IEquatable<ArchiveMediaKey>
{
    public readonly ArchiveTypes ArchiveType;
    public readonly Gardalor.NewArchive.MediaTypes MediaType;
    public readonly Guid UniqueMediaKey;

    public ArchiveMediaKey(ArchiveTypes archiveType, Gardalor.NewArchive.MediaTypes mediaType, Guid uniqueMediaKey)
    {
        ArchiveType = archiveType;
        MediaType = mediaType;
        UniqueMediaKey = uniqueMediaKey;
    }

    public bool Equals(ArchiveMediaKey other)
    {
        return ArchiveType == other.ArchiveType && MediaType == other.MediaType && UniqueMediaKey == other.UniqueMediaKey;
    }
}
