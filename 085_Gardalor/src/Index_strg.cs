/*
 * Declares two interfaces over archive files: a tracker that adds, resolves and checks items, and
 * a storage unit that updates, refreshes and removes them and turns timestamps into ages.
 */
using System;

internal interface IArchiveNodeTracker
{
    void AddItem(ArchiveFile archiveRecord);
    void RemoveItem(ArchiveFile archiveRecord);
    ArchiveFile ResolveItem(ArchiveFile archiveRecord);
    ArchiveFile ResolveParent(ArchiveFile archiveRecord);
    bool ContainsItem(ArchiveFile archiveRecord);
    void SetItemSize(ArchiveFile archiveRecord, long rfOffset);
    /// <summary>
    /// Unlike the other members, this lookup is keyed by a record Guid rather than by an
    /// ArchiveFile.
    /// </summary>
    bool TryGetLastArchiveTime(Guid recordId, out DateTime time);
}
internal interface IStorageUnit
{
    ArchiveFile ResolveItem(ArchiveFile archiveRecord);
    ArchiveFile ResolveParent(ArchiveFile archiveRecord);
    void UpdateItem(ArchiveFile archiveRecord);
    void Refresh();
    void RemoveItem(ArchiveFile archiveRecord);
    /// <summary>
    /// Returns the age as a double, so the result can hold fractions of a day.
    /// </summary>
    double GetAgeInDays(DateTime dateTime);
    void SetItemSize(ArchiveFile archiveRecord, long rfOffset);
    bool TryGetLastArchiveTime(Guid recordId, out DateTime time);
}
