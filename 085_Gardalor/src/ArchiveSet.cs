/*
 * Keeps one storage adapter per archive source, keyed by the source's id, and routes reads to
 * them. A stream description is resolved through the download registry, whose entry key names the
 * container; each thread caches those results. Start, stop, refresh, entry listing and state
 * collection each run over a snapshot of the containers.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Gardalor.NewArchive;

internal class ArchiveSet : ArchiveReaderBase2{
    private readonly IDownloadRegistry _registry;

    /// <summary>
    /// Holds one adapter per distinct source id; when two sources share an id, TryAdd keeps the
    /// first and drops the rest.
    /// </summary>
    private readonly
        ConcurrentDictionary<Guid, IChannelArchive> _archives =
            new ConcurrentDictionary<Guid, IChannelArchive>();
    /// <summary>
    /// Each thread gets its own dictionary, so the cache needs no locking; an entry stays for the
    /// thread's lifetime even if the registry later changes.
    /// </summary>
    private
        readonly ThreadLocal<Dictionary<StreamDescription, IChannelArchive>>
        _readerCache =
            new ThreadLocal<Dictionary<StreamDescription, IChannelArchive>>(
                () =>
                    new Dictionary
                        <StreamDescription, IChannelArchive>());

    public ArchiveSet(
        IDownloadRegistry mediaDescriptionsInfo,List<IArchiveSource> storageContainers)
    {
        if (null == mediaDescriptionsInfo)
            throw new ArgumentNullException("mediaDescriptionsInfo");
        if (null == storageContainers)
            throw new ArgumentNullException("storageContainers");
        // At least one container is required, which the Guid overload's fallback to First() relies
        // on.
        if (storageContainers.Count < 1)
            throw new ArgumentOutOfRangeException("storageContainers");
        _registry = mediaDescriptionsInfo;
        foreach (IArchiveSource storageContainer in storageContainers)
        {
            // A null element throws partway through the loop, after earlier sources were already
            // added.
            if (null == storageContainer)
                throw new ArgumentOutOfRangeException("storageContainers");
            _archives.TryAdd(
                storageContainer.Id,
                new ArchiveStorageAdapter(storageContainer));
        }
    }

    protected override IChannelArchive ResolveReader(
        StreamDescription fileId)
    {
        IChannelArchive ret;
        // Only resolved readers are cached, so a file unknown at first lookup is looked up again
        // on that thread.
        if (!_readerCache.Value.TryGetValue(fileId, out ret))
        {
            StoredRecord info;
            // The registry entry's Key is used as the container id; an unknown description or an
            // unknown container leaves ret null.
            if (_registry.TryGetEntry(fileId, out info))
            {
                var storageContainerId = info.Key;
                if (!_archives.TryGetValue(storageContainerId, out ret))
                    ret = null;
            }
            if (ret != null)
                _readerCache.Value.Add(fileId, ret);
        }
        return ret;
    }

    protected override IChannelArchive ResolveReader(Guid containerId)
    {
        // Returns the container with the given id, or the first container in dictionary order if
        // none matches.
        IChannelArchive ret;
        return _archives.TryGetValue(containerId, out ret) ? ret : _archives.First().Value;
    }

    public override void LoadArchive()
    {
        // ToList takes a snapshot, so each pass iterates a fixed list rather than the live
        // concurrent dictionary.
        foreach (IChannelArchive archive in _archives.Values.ToList())
        {
            archive.Start();
        }
    }

    public override void UnloadAchive()
    {
        foreach (IChannelArchive archive in _archives.Values.ToList())
        {
            archive.Stop();
        }
    }

    public override ArchiveInfo GetArchiveInfo()
    {
        var archives = _archives.Values.ToList();
        var jarchives = new List<ArchiveDescriptionInfo>();
        foreach (IChannelArchive archive in archives)
        {
            // Entries are concatenated container by container, in dictionary order.
            jarchives.AddRange(archive.GetAllEntries());
        }
        return new ArchiveInfo(jarchives);
    }

    public void Refresh()
    {
        foreach (IChannelArchive archive in _archives.Values.ToList())
        {
            archive.UpdateDescriptionsFiles();
        }
    }

    public RecordTable GetRecordTable()
    {
        return _registry.GetCurrentState();
    }

    public ArchiveIoStats GetState()
    {
        var archives = _archives.Values.ToList();
        var checkunits = new ArchiveQueueSettingsData();
        foreach (IChannelArchive archive in archives)
        {
            // Each container's state is added to one collection, which is returned as the set's
            // state.
            checkunits.Add(archive.GetState());
        }
        return checkunits;
    }
}
