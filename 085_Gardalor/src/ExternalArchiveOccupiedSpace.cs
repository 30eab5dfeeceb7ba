/*
 * Keeps an estimate of the bytes one logical archive drive occupies. The constructor starts a
 * worker thread that every 5 seconds adds the drive's used size to its database folder size and
 * stores the sum in a cache under a lock. GetDriveOccupiedBytes only returns that cached value,
 * which is 0 until the first pass finishes. The folder is measured again only when the timed check
 * allows it; otherwise the last size is reused. If the loop throws, the cache is reset to 0 and
 * the thread ends.
 */
using System;
using System.IO;
using System.Threading;
using Gardalor.Util;

class ExternalArchiveOccupiedSpace : IDriveSpaceInfo
{
    private readonly Guid driveId;
    private readonly ArchiveStorageManager storageManager;
    /// <summary>
    /// This and dbFolderBytes are read and written only by the worker thread, so they need no lock.
    /// </summary>
    private int lastDirectorySizeCheck;
    private long dbFolderBytes;
    private long cachedOccupiedBytes;
    private readonly object syncRoot = new object();

    public ExternalArchiveOccupiedSpace(Guid driveId, ArchiveStorageManager filesInfoRepository)
    {
        if (filesInfoRepository == null)
        {
            throw new ArgumentNullException("filesInfoRepository");
        }
        this.driveId = driveId;
        storageManager = filesInfoRepository;
        ThreadWrapper.Run(UpdateCacheWork, string.Format("ExternalArchiveOccupiedSpace drive={0}", this.driveId));
    }

    public long GetDriveOccupiedBytes()
    {
        var driveOccupiedBytes = 0L;
        lock (syncRoot)
        {
            driveOccupiedBytes = cachedOccupiedBytes;
        }
        return driveOccupiedBytes;
    }

    private void UpdateCacheWork(ThreadArgs threadArgs)
    {
        try
        {
            while (threadArgs.IsNotCanceled)
            {
                var newDriveSpaceManagerInfo = CalculateOccupiedBytes();
                lock (syncRoot)
                {
                    cachedOccupiedBytes = newDriveSpaceManagerInfo;
                }

                // Cancellation is seen only at the loop test, so stopping can take up to this
                // pause.
                Thread.Sleep(5000);
            }
        }
        catch (Exception ex)
        {
            lock (syncRoot)
            {
                cachedOccupiedBytes = 0;
            }
            ArchiveLogs.ErrorLogger.LogException(ex, string.Format("ExternalArchiveOccupiedSpace drive={0}", driveId));
        }
    }

    private long CalculateOccupiedBytes()
    {
        var driveOccupiedBytes = 0L;
        try
        {
            // Find returns null when no entry matches this drive, and the result is then 0 bytes.
            var driveInfo = storageManager.GetLogicDriveEntries().Find(IsTargetDrive);
            if (driveInfo != null)
            {
                driveOccupiedBytes += driveInfo.UsedSize;

                if (driveOccupiedBytes < 0)
                {
                    driveOccupiedBytes = 0;
                }
                if (TimeoutChecks.RestartIfElapsed(ref lastDirectorySizeCheck, 5000d))
                {
                    string path = Path.Combine(driveInfo.Config.ArchiveBaseDirectory, ArchiveManager.DbFolderName);
                    dbFolderBytes = DirectoryHelper.GetDirectorySize(path, false);
                    if (dbFolderBytes < 0)
                    {
                        dbFolderBytes = 0;
                    }
                }

                // A used size of 1000 and a folder of 200 give 1200; an exception after the used
                // size was added returns that partial sum.
                driveOccupiedBytes += dbFolderBytes;
            }
        }
        catch (Exception ex)
        {
            ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка в GetDriveOccupiedBytes().");
        }
        return driveOccupiedBytes;
    }

    private bool IsTargetDrive(ArchiveFileOptions driveInfo)
    {
        return driveInfo.Config.ArchiveLogicDriveId == driveId;
    }
}
