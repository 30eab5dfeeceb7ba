/*
 * Keeps a lock-guarded list of drive ids marked unavailable. It answers availability either from
 * that list or by probing the drive's free space. A probe clears any earlier mark and, if it
 * fails, records the drive again; callers can also mark and unmark drives directly. In writer-only
 * mode no id is ever added, so cached lookups always report the drive as available.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Отслеживает доступность дисков на которых сохраняются записи
/// </summary>
internal class DriveAvailabilityTracker : IDriveAvailability
{
    private readonly List<DriveArchiveStore> _allDrives;
    private readonly bool _writerOnly;

    private readonly object _lockObject = new object();
    /// <summary>
    /// Each id appears here at most once, because both paths that add an id first check for it or
    /// remove it.
    /// </summary>
    private readonly List<Guid> _unavailableDrives = new List<Guid>();

    public DriveAvailabilityTracker(List<DriveArchiveStore> allDrives, bool writerOnly)
    {
        _allDrives = allDrives;
        _writerOnly = writerOnly;
    }

    public bool IsDriveAvailable(Guid driveId, bool checkAvailable)
    {
        lock (_lockObject)
        {
            if (checkAvailable)
            {
                if (_unavailableDrives.Contains(driveId))
                {
                    _unavailableDrives.Remove(driveId);
                }

                // An id missing from _allDrives also fails this probe, so outside writer-only mode
                // it gets marked unavailable.
                if (!CheckDriveAvailable(driveId))
                {
                    if (!_writerOnly)
                    {
                        _unavailableDrives.Add(driveId);
                    }

                    return false;
                }

                return true;
            }

            // Cached answer only; the drive is not probed.
            return !_unavailableDrives.Contains(driveId);
        }
    }

    /// <summary>
    /// Помечает диск "не доступным"
    /// </summary>
    /// <param name="driveId">Идентификатор диска</param>
    public void SetDriveAsUnavailable(Guid driveId)
    {
        if (_writerOnly)
        {
            return;
        }

        lock (_lockObject)
        {
            if (!_unavailableDrives.Contains(driveId))
            {
                _unavailableDrives.Add(driveId);
            }
        }
    }

    /// <summary>
    /// Помечает диск "доступным"
    /// </summary>
    /// <param name="driveId">ID диска</param>
    public void SetDriveAsAvailable(Guid driveId)
    {
        lock (_lockObject)
        {
            if (_unavailableDrives.Contains(driveId))
            {
                _unavailableDrives.Remove(driveId);
            }
        }
    }

    private bool CheckDriveAvailable(Guid driveId)
    {
        var drive = _allDrives.Find(d => d.StorageDrive.DriveId.Equals(driveId));
        if (drive == null)
        {
            return false;
        }
        // Only the success flag of the free-space query matters; the byte count is discarded.
        return drive.TryGetFreeSpaceInBytes(out _);
    }
}
