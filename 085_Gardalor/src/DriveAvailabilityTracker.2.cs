/*
 * Keeps a list of drive ids marked unavailable, with every read and change of that list under one
 * lock. IsDriveAvailable either re-checks the drive against the repository list or only reads the
 * marks. When skipUnavailableTracking is set, neither a failed check nor SetDriveAsUnavailable
 * adds a mark.
 */
using System;
using System.Collections.Generic;



internal class DriveAvailabilityTracker : IDriveAvailability
{
  private readonly List<IArchiveRepository> drives;
  private readonly bool skipUnavailableTracking;
  private readonly object syncRoot = new object();
  private readonly List<Guid> unavailableDrives = new List<Guid>();



  public DriveAvailabilityTracker(List<IArchiveRepository> a, bool b)
  {
    drives = a;
    skipUnavailableTracking = b;
  }
  /// <summary>
  /// With b true, any old mark is cleared and the drive is re-checked; a failed check returns false
  /// and marks the drive unless tracking is skipped. With b false only the marks are read, so an id
  /// never marked counts as available.
  /// </summary>
  public bool IsDriveAvailable(Guid a, bool b)
  {
    lock (syncRoot)
    {
      if (b)
      {
        if (unavailableDrives.Contains(a))
        {
          unavailableDrives.Remove(a);
        }
        if (!CheckDrive(a))
        {
          if (!skipUnavailableTracking)
          {
            unavailableDrives.Add(a);
          }
          return false;
        }
        return true;
      }
      return !unavailableDrives.Contains(a);
    }
  }
  public void SetDriveAsUnavailable(Guid a)
  {
    if (skipUnavailableTracking)
    {
      return;
    }
    lock (syncRoot)
    {
      if (!unavailableDrives.Contains(a))
      {
        unavailableDrives.Add(a);
      }
    }
  }
  public void SetDriveAsAvailable(Guid a)
  {
    lock (syncRoot)
    {
      if (unavailableDrives.Contains(a))
      {
        unavailableDrives.Remove(a);
      }
    }
  }
  /// <summary>
  /// A drive passes when a repository with that id is in the list and reports its free space; the
  /// amount itself is ignored. An unknown id fails.
  /// </summary>
  private bool CheckDrive(Guid guid)
  {
    IArchiveRepository repository = drives.Find((IArchiveRepository a) => a._ga7fCo2zVOFhD5bm24Kf6wfBwo.DriveId.Equals(guid));
    if (repository == null)
    {
      return false;
    }
    long maxFreeSpace;
    return repository.TryGetFreeSpace(out maxFreeSpace);
  }
}
