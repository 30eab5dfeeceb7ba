using System;

/// <summary>
/// One stream's files as the archive holds them (FilesCache gives one for each stream with files): the stream,
/// which of its descriptions, and the time its earliest file begins and its last file ends.
/// </summary>
public class ArchiveDescriptionInfo
{
    public ArchiveDescriptionInfo(ArchiveMediaKey archiveKey, int index, DateTime begin, DateTime end, long size = 0)
    {
        Size = size;
        ArchiveKey = archiveKey;
        Index = index;
        Begin = begin;
        End = end;
    }

    public ArchiveMediaKey ArchiveKey { get; private set; }

    public int Index { get; private set; }

    public DateTime Begin { get; private set; }

    public DateTime End { get; private set; }

    /// <summary>The bytes of the stream's files.</summary>
    public long Size { get; private set; }

    /// <summary>
    /// How many days back the stream's earliest file reaches from now (the storage container's archive depth).
    /// </summary>
    public double DeepnessDays
    {
        get { return (DateTime.UtcNow - Begin).TotalDays; }
    }
}
