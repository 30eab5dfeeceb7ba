/*
 * Tracks the bytes used on each drive and reports how much space a new index may take. FindIndex
 * takes the smaller of the OS-reported free space, less reserves, and the space the tracked totals
 * allow. AddIndex and RemoveIndex adjust the tracked totals under the same lock that FindIndex
 * reads them under.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StorageDriveInfo = Gardalor.NewArchive.StorageDriveInfo;

internal class StorageDriveSelector : IIndexStore
{
    private readonly List<TrackedDriveInfo> _drives;
    private readonly object _syncRoot;
    public StorageDriveSelector(IEnumerable<DriveArchiveStore> storageDrives)
    {
        _drives=new List<TrackedDriveInfo>();
        _syncRoot=new object();
        if (null == storageDrives)
            throw new ArgumentNullException("storageDrives");
        foreach (var storageDrive in storageDrives)
        {
            _drives.Add(new TrackedDriveInfo(storageDrive.StorageDrive));
        }
    }

    public FlaggedValue FindIndex(DriveArchiveStore storageDrive,
                                  long         minSize)
    {
        if(null==storageDrive)
            throw new ArgumentNullException("storageDrive");
        // First throws InvalidOperationException if the drive is not one passed to the
        // constructor.
        var drive = _drives.First(a => a.DriveId == storageDrive.StorageDrive.DriveId);
        long physicalFreeSpace=0;//свободное место на зиске
        var timeforsome=new ArchiveTimer(100);
        timeforsome.RegisterPath("");
        long availablespace;
        var rez =
            storageDrive.TryGetFreeSpaceInBytes(out availablespace);
        timeforsome.UnregisterPath("TryGetAvailableSpaceInBytes");
        // If the free-space query fails, physicalFreeSpace stays 0 and the returned flag is false.
        // Example: 100 GB free with KeepFreeBytes of 10 GB gives 100 − 10 − 2 GiB, about 88 GB.
        if (rez)
            physicalFreeSpace= availablespace - drive.KeepFreeBytes - 2147483648;//резервирование под файловую систему

        lock (_syncRoot)
        {
            // Space allowed by the tracked total, less what the drive's external occupant reports.
            // The lower of this and the physical figure wins.
            var currfreespace = drive.MaxStorageBytes - drive.UsedBytes;//свободное место согласно текущей базе
            timeforsome.RegisterPath("");
            currfreespace -= storageDrive.ExternalOccupiedSpace.GetDriveOccupiedBytes(); //рассчитанная свободное на диске место
            timeforsome.UnregisterPath("GetDriveOccupiedBytes");
            if (currfreespace < physicalFreeSpace)
                physicalFreeSpace = currfreespace;

            // Below minSize the result is forced to 0. Example: 500 MB available with a 1 GB
            // minimum returns 0, and a negative figure also returns 0 when minSize is not
            // negative.
            if (physicalFreeSpace < minSize)
                physicalFreeSpace = 0;
        }
        return new FlaggedValue(rez, physicalFreeSpace); 
    }

    public void AddIndex(Guid driveId, long occupiedSpace)
    {
        // Every drive with a matching id is updated; an unknown id changes nothing.
        foreach (var a in _drives)
        {
            if (a.DriveId == driveId)
            {
                lock(_syncRoot)
                    a.UsedBytes += occupiedSpace;
            }
        }
    }

    public void RemoveIndex(Guid driveId, long freeSpace)
    {
        foreach (var a in _drives)
        {
            if (a.DriveId == driveId)
            {
                lock (_syncRoot)
                    a.UsedBytes -= freeSpace;
            }
        }
    }

    private class TrackedDriveInfo: StorageDriveInfo
    {
        /// <summary>
        /// Starts at 0 and is read or changed only under the selector's _syncRoot.
        /// </summary>
        public long UsedBytes;
        public TrackedDriveInfo(StorageDriveInfo original): base(original.DriveId, original.StoragePath, original.KeepFreeBytes, original.MaxStorageBytes, original.OneFileLengthInBytes, original.EmergencyDrive, false, 10)
        {
        } 
    }
}
