/*
 * Gates archive cleanup on a cached flag, and every member does its work under one lock.
 * RefreshCanFreeSpace sets the flag from the realTimeChanges option or the archive service's
 * readiness. Outside initialization mode, it then refreshes a service that is not ready and
 * creates the video and audio archive drives. TryFreeSpace and DeleteFilesByMaxDeepness act only
 * while the flag is set. After acting, they clear the flag and refresh the service if it is no
 * longer ready. The flag starts false, so nothing is freed until RefreshCanFreeSpace has run, and
 * exceptions in the three worker methods are logged and turned into false or a no-op.
 */
using System;
using Gardalor.NewArchive;

class DriveSpaceCleaner : ArchiveCleanerBase, IArchiveCleaner
{
    private bool canFreeSpace;
    private readonly object syncRoot = new object();
    private readonly DateTime createdUtc;
    private readonly IArchiveService archiveService;
    /// <summary>
    /// When true, RefreshCanFreeSpace only sets the flag and the two freeing methods do nothing;
    /// TryGetMinArchiveTime does not check it.
    /// </summary>
    private readonly bool initializationVersion;
    private readonly bool realTimeChanges;

    public bool IsSpaceFreeable
    {
        get
        {
            lock (syncRoot)
            {
                return canFreeSpace;
            }
        }
    }

    public DateTime CreatedUtc
    {
        get
        {
            lock (syncRoot)
            {
                return createdUtc;
            }
        }
    }

    public DriveSpaceCleaner(DateTime curTimeUtc, IArchiveService check, bool initializationVersion = false, bool realTimeChanges = false)
    {
        createdUtc = curTimeUtc;
        archiveService = check;
        this.initializationVersion = initializationVersion;
        this.realTimeChanges = realTimeChanges;
    }

    public void RefreshCanFreeSpace()
    {
        lock (syncRoot)
        {
            // With realTimeChanges true the flag is set without calling IsReady at all, because ||
            // short-circuits.
            canFreeSpace = realTimeChanges || archiveService.IsReady();
            if (initializationVersion)
            {
                return;
            }

            if (!canFreeSpace)
            {
                // The drives below are created whether or not the service was ready.
                archiveService.Refresh();
            }

            archiveService.CreateArchiveDrive(DateTime.UtcNow, true, ArchiveTypes.Video);
            archiveService.CreateArchiveDrive(DateTime.UtcNow, true, ArchiveTypes.Audio);
        }
    }

    public bool CanFreeSpace()
    {
        lock (syncRoot)
        {
            return canFreeSpace;
        }
    }

    public bool TryFreeSpace(Guid driveId, out long freeBytes)
    {
        lock (syncRoot)
        {
            // Assigned first so the out value is defined on the initialization-mode return and
            // when the flag is clear.
            freeBytes = 0;
            if (initializationVersion)
            {
                return false;
            }

            try
            {
                var result = false;
                if (canFreeSpace)
                {
                    result = archiveService.TryGetDriveSize(driveId, out freeBytes);
                    // Readiness is checked after the size query, so that result is still returned
                    // once, and later calls return false until the flag is refreshed.
                    if (!archiveService.IsReady())
                    {
                        canFreeSpace = false;
                        archiveService.Refresh();
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка в TryFreeSpace().");
                return false;
            }
        }
    }

    public void DeleteFilesByMaxDeepness(double maxDeepness)
    {
        lock (syncRoot)
        {
            if (initializationVersion)
            {
                return;
            }

            try
            {
                if (canFreeSpace)
                {
                    archiveService.DeleteOlderThan(maxDeepness);
                    if (!archiveService.IsReady())
                    {
                        canFreeSpace = false;
                        archiveService.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка в DeleteFilesByMaxDeepness().");
            }
        }
    }

    public bool TryGetMinArchiveTime(Guid driveId, out DateTime time)
    {
        time = DateTime.MinValue;
        lock (syncRoot)
        {
            try
            {
                // Only reads the flag; unlike the methods above, a failed lookup here never clears
                // it.
                if (!canFreeSpace)
                {
                    return false;
                }
                if (!archiveService.TryGetArchiveStart(driveId, out time))
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка в TryGetMinArchiveTime().");
                return false;
            }
        }
    }
}
