using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.NewArchive;

/// <summary>
/// What the archive holds, stream by stream (the archive set's entries); asked for the time the stored files of a
/// source, or of the whole archive, begin at.
/// </summary>
public class ArchiveInfo
{
    private readonly List<ArchiveDescriptionInfo> _entries;

    public ArchiveInfo(List<ArchiveDescriptionInfo> entries)
    {
        _entries = entries;
    }

    /// <summary>The time the earliest file of the source's stream of that archive and media begins; null: none.</summary>
    public DateTime? GetState(Guid sourceId, ArchiveTypes archiveType, Gardalor.NewArchive.MediaTypes mediaType)
    {
        return Earliest(_entries.Where(e => e.ArchiveKey.UniqueMediaKey == sourceId
            && e.ArchiveKey.ArchiveType == archiveType && e.ArchiveKey.MediaType == mediaType));
    }

    /// <summary>The time the earliest file of the whole archive begins; null when it holds none.</summary>
    public DateTime? GetState()
    {
        return Earliest(_entries);
    }

    /// <summary>The time the earliest file of any of these sources begins; null: none.</summary>
    public DateTime? GetFirstTime(List<Guid> sourceIds)
    {
        return Earliest(_entries.Where(e => sourceIds.Contains(e.ArchiveKey.UniqueMediaKey)));
    }

    /// <summary>The time the latest file of the source's stream of that archive and media ends; null: none.</summary>
    public DateTime? GetLastTime(Guid sourceId, ArchiveTypes archiveType, Gardalor.NewArchive.MediaTypes mediaType)
    {
        return Latest(_entries.Where(e => e.ArchiveKey.UniqueMediaKey == sourceId
            && e.ArchiveKey.ArchiveType == archiveType && e.ArchiveKey.MediaType == mediaType));
    }

    /// <summary>The time the latest file of the whole archive ends; null when it holds none.</summary>
    public DateTime? GetLastTime()
    {
        return Latest(_entries);
    }

    /// <summary>The bytes of the files of these sources' streams.</summary>
    public long GetTotalSize(List<Guid> sourceIds)
    {
        return _entries.Where(e => sourceIds.Contains(e.ArchiveKey.UniqueMediaKey)).Sum(e => e.Size);
    }

    public List<ArchiveDescriptionInfo> GetAllEntries()
    {
        return _entries;
    }

    private static DateTime? Earliest(IEnumerable<ArchiveDescriptionInfo> entries)
    {
        DateTime? earliest = null;
        foreach (ArchiveDescriptionInfo entry in entries)
        {
            if (earliest == null || entry.Begin < earliest.Value)
                earliest = entry.Begin;
        }
        return earliest;
    }

    private static DateTime? Latest(IEnumerable<ArchiveDescriptionInfo> entries)
    {
        DateTime? latest = null;
        foreach (ArchiveDescriptionInfo entry in entries)
        {
            if (latest == null || entry.End > latest.Value)
                latest = entry.End;
        }
        return latest;
    }
}
