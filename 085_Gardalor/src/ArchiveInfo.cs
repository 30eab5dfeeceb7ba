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
}
