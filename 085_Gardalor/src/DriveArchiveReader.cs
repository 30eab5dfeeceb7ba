/*
 * Maps media descriptions to per-drive archive managers and fans lifecycle and query calls out to
 * every manager. The constructor builds one manager per drive, keyed by drive id. Lookups by media
 * description go through a per-thread cache in front of the shared dictionary and the description
 * registry. Each bulk method copies the managers under syncRoot and calls them after releasing it,
 * so a slow manager call never holds the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;



internal class DriveArchiveReader : DriveArchiveReaderBase
{
  private readonly _BdppwEDSKDD9v6p00ICCrXdIRGP mediaDescriptions;

  /// <summary>
  /// Maps drive id to manager; it is filled only in the constructor and read under syncRoot.
  /// </summary>
  private readonly Dictionary<Guid, IArchiveManager> managers = new Dictionary<Guid, IArchiveManager>();

  private readonly object syncRoot = new object();

  /// <summary>
  /// Per-thread cache from media description to manager, so repeat lookups on one thread skip the
  /// lock. Nothing in this class removes entries, so a cached result, null included, lasts for the
  /// thread's lifetime.
  /// </summary>
  private readonly ThreadLocal<Dictionary<MediaDescription, IArchiveManager>> managerCache = new ThreadLocal<Dictionary<MediaDescription, IArchiveManager>>(() => new Dictionary<MediaDescription, IArchiveManager>());



  public DriveArchiveReader(_BdppwEDSKDD9v6p00ICCrXdIRGP mediaDescriptionsInfo, List<IArchiveDrive> storageContainers)
  {
    lock (syncRoot)
    {
      if (mediaDescriptionsInfo == null)
      {
        throw new ArgumentNullException("mediaDescriptionsInfo");
      }
      if (storageContainers == null)
      {
        throw new ArgumentNullException("storageContainers");
      }
      // At least one drive is required; an empty list or a null element throws
      // ArgumentOutOfRangeException.
      if (storageContainers.Count < 1)
      {
        throw new ArgumentOutOfRangeException("storageContainers");
      }
      mediaDescriptions = mediaDescriptionsInfo;
      foreach (IArchiveDrive storageContainer in storageContainers)
      {
        if (storageContainer == null)
        {
          throw new ArgumentOutOfRangeException("storageContainers");
        }
        // Dictionary.Add throws ArgumentException if two drives share the same id.
        managers.Add(storageContainer.DriveId, new _0J26kv453JqdlPwMIACFT3y2sco(storageContainer));
      }
    }
  }

  /// <summary>
  /// On a cache miss, finds the description's registry entry and its drive id under the lock, then
  /// caches the manager found. The result stays null when the description or its drive is unknown.
  /// </summary>
  protected override IArchiveManager _ZwGgtkVwWFusVqvEmt0LfoOgZKh(MediaDescription slimQueueInfo)
  {
    if (!managerCache.Value.TryGetValue(slimQueueInfo, out var value))
    {
      lock (syncRoot)
      {
        if (mediaDescriptions.TryGetEntryByMedia(slimQueueInfo, out var mediaDescription))
        {
          Guid driveId = mediaDescription._DHBCT90wefhQOyM4my8MhoWAftQ;
          if (!managers.TryGetValue(driveId, out value))
          {
            value = null;
          }
        }
      }
      // Add cannot collide here, because the cache belongs to this thread and the key was missing
      // just above.
      managerCache.Value.Add(slimQueueInfo, value);
    }
    return value;
  }

  /// <summary>
  /// Returns the first manager in the dictionary without consulting the id. The constructor
  /// guarantees that at least one manager exists.
  /// </summary>
  protected override IArchiveManager _ZwGgtkVwWFusVqvEmt0LfoOgZKh(Guid mediaDescriptionId)
  {
    lock (syncRoot)
    {
      KeyValuePair<Guid, IArchiveManager> keyValuePair = managers.First();
      return keyValuePair.Value;
    }
  }

  public override void LoadArchive()
  {
    List<IArchiveManager> list = new List<IArchiveManager>();
    lock (syncRoot)
    {
      list.AddRange(managers.Values);
    }
    foreach (IArchiveManager item in list)
    {
      item.StartAll();
    }
  }

  public override void UnloadAchive()
  {
    List<IArchiveManager> list = new List<IArchiveManager>();
    lock (syncRoot)
    {
      list.AddRange(managers.Values);
    }
    foreach (IArchiveManager item in list)
    {
      item.StopAll();
    }
  }

  /// <summary>
  /// Gathers the entries of all managers into one list and builds a single time range from them.
  /// </summary>
  public override ArchiveTimeRange GetArchiveInfo()
  {
    List<IArchiveManager> list = new List<IArchiveManager>();
    lock (syncRoot)
    {
      list.AddRange(managers.Values);
    }
    List<ArchiveEntry> list2 = new List<ArchiveEntry>();
    foreach (IArchiveManager item in list)
    {
      list2.AddRange(item.GetArchiveEntries());
    }
    return new ArchiveTimeRange(list2);
  }

  public void Refresh()
  {
    List<IArchiveManager> list = new List<IArchiveManager>();
    lock (syncRoot)
    {
      list.AddRange(managers.Values);
    }
    foreach (IArchiveManager item in list)
    {
      item.ReloadDrives();
    }
  }

  /// <summary>
  /// Delegates to the description registry without taking syncRoot.
  /// </summary>
  public _M4Lepk3Fosbf9w5R0v60eUf05Zc GetMediaDescriptions()
  {
    return mediaDescriptions.CaptureState();
  }

  /// <summary>
  /// Merges each manager's state into one statistics object, which is returned as ArchiveState.
  /// </summary>
  public ArchiveState GetStatistics()
  {
    List<IArchiveManager> list = new List<IArchiveManager>();
    lock (syncRoot)
    {
      list.AddRange(managers.Values);
    }
    _bsQD4ju8fqYJ29btSKi8mwfvIey statistics = new _bsQD4ju8fqYJ29btSKi8mwfvIey();
    foreach (IArchiveManager item in list)
    {
      statistics._pmHcRNFsVqDw7a93IlbfzYvhkkD(item.GetManagerState());
    }
    return statistics;
  }
}
