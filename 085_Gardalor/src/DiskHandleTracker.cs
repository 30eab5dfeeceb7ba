/*
 * Routes each FileHandleRecord to a DiskHandleSet keyed by the disk Guid read from its
 * ArchiveRecord and answers oldest-time queries per disk. Sets are created the first time any
 * method touches a disk id.
 */
using System;
using System.Collections.Generic;

internal class DiskHandleTracker
{
    public void AddHandle(FileHandleRecord handleRecord)
    {
        Guid diskId = handleRecord.Disk._g212pEAOH4rh8LgZQPQNfgGhNHC._lOMFpSVscJTPXENZCdxN2UCbvOe;
        GetOrCreateSet(diskId).AddHandle(handleRecord);
    }

    public void RemoveHandle(FileHandleRecord handleRecord)
    {
        Guid diskId = handleRecord.Disk._g212pEAOH4rh8LgZQPQNfgGhNHC._lOMFpSVscJTPXENZCdxN2UCbvOe;
        // Removing from a disk that has never been seen first creates an empty set for it.
        GetOrCreateSet(diskId).RemoveHandle(handleRecord);
    }

    /// <summary>
    /// For an unknown disk, an empty set is created, so the result is false and oldestTime is
    /// DateTime.MaxValue.
    /// </summary>
    public bool TryGetOldestTime(Guid diskId, out DateTime oldestTime)
    {
        return GetOrCreateSet(diskId).TryGetOldestTime(out oldestTime);
    }

    /// <summary>
    /// Performs a lookup with a lazy insert. Nothing in this class ever removes a set, so the
    /// dictionary keeps every disk id it has seen.
    /// </summary>
    private DiskHandleSet GetOrCreateSet(Guid diskId)
    {
        DiskHandleSet handleSet;
        if (!_setsByDisk.TryGetValue(diskId, out handleSet))
        {
            handleSet = new DiskHandleSet();
            _setsByDisk.Add(diskId, handleSet);
        }

        return handleSet;
    }

    private readonly Dictionary<Guid, DiskHandleSet> _setsByDisk =
        new Dictionary<Guid, DiskHandleSet>();
}
