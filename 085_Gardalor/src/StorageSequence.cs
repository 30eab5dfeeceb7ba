/*
 * Groups file access events into a list of ChainCache storages kept in time order, and answers
 * tree-style queries across them. AttachFile adds the event's length to a running total, then
 * tries three placements in order. First it tries the storage whose start is the closest earlier
 * one within a day, then the most recently used storage if within ten minutes. Otherwise it
 * inserts a new storage in time order. A dictionary maps each event Pointer to its storage Id, so
 * AddFile, GetParent and GetNextSibling can find that storage again. Derived classes supply the
 * maximum gap in days.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Хранитель хранилища, у него порядок снизу верх
/// </summary>
internal abstract class StorageSequence : IFileTree
{
	private readonly IDriveAvailability _settings;
	private long _sumOfSizeInMiB;
	private ChainCache _lastStorageHolder;

	private readonly List<ChainCache> _filesStorages = new List<ChainCache>();
	private readonly Dictionary<IntPtr, Guid> _dicOfProvidersReference = new Dictionary<IntPtr, Guid>();

	protected StorageSequence(IDriveAvailability settings)
	{
		_settings = settings;
	}

	/// <summary>
	/// Sums the cost of every storage, then adds the gap between each pair of neighbouring storages
	/// and the gap from the last storage to time, each clipped by CalculateMaxHoleSizeInDays. It
	/// needs at least one storage, since Last() throws on an empty list.
	/// </summary>
	public double GetTimeValue(DateTime time)
	{
		// The timer only records checkpoint labels and does not affect the returned value.
		ArchiveTimer t = new ArchiveTimer(1500);
        t.RegisterPath("start GetSourceDeepnessInDays");
        double len = _filesStorages.Sum(pair => pair.TotalCost());
        t.UnregisterPath("GetSourceDeepnessInDays 1 (_filesStorages.Count): " + _filesStorages.Count);
        double IntraStorageDeepnessInDays = CalculateMaxHoleSizeInDays();
		for (int i = 0; i < _filesStorages.Count - 1; i++)
		{
			len += DayGapCalculator.ClippedSpanDays(_filesStorages[i].Last.Record, _filesStorages[i + 1].First.Record, IntraStorageDeepnessInDays);
		}
        t.UnregisterPath("GetSourceDeepnessInDays 2");
        len += DayGapCalculator.ClippedSpanToDate(_filesStorages.Last().Last.Record, time, IntraStorageDeepnessInDays);
        t.UnregisterPath("GetSourceDeepnessInDays 3");
        return len;
	}
	
	public void AttachFile(FileAccessEvent provider)
	{
		var archProvider = provider.Record;
		// The size is counted before placement, so it is added whichever of the three paths takes
		// the event.
		_sumOfSizeInMiB += archProvider.GetVersion().Length;
		if (CheckIfProviderCanBeAttachedToItsStorage(provider))
			return;
		if (CheckIfProviderCanBeAttachedToLastStorage(provider))
			return;
		NewStorageHolderCreationPlusProviderAdding(provider);
	}

	private void NewStorageHolderCreationPlusProviderAdding(FileAccessEvent provider)
	{
		var archProvider = provider.Record;
		var pKey = provider.Pointer;
		// Walks back from the end until it finds a storage whose last entry was created no later
		// than the event. For example, with last entries at 10:00, 12:00 and 14:00 and an event at
		// 13:00, the index stops at 2, between the second and third storage.
		int tmpIndex = _filesStorages.Count;
		while (tmpIndex > 0)
		{
			if (archProvider.GetVersion().Created.Time >=
			    _filesStorages[tmpIndex - 1].Last.Record.GetVersion().Created.Time)
				break;
			--tmpIndex;
		}
		var intraStorageDeepnessInDays = CalculateMaxHoleSizeInDays();
		var newStorageHolder = new ChainCache(_settings, intraStorageDeepnessInDays);
		_dicOfProvidersReference[pKey] = newStorageHolder.Id;
		_filesStorages.Insert(tmpIndex, newStorageHolder);
		_filesStorages[tmpIndex].AttachFile(provider);
		// The new storage becomes the candidate for the next
		// CheckIfProviderCanBeAttachedToLastStorage call.
		_lastStorageHolder = newStorageHolder;
	}

	private bool CheckIfProviderCanBeAttachedToLastStorage(FileAccessEvent provider)
	{
		var archProvider = provider.Record;
		var pKey = provider.Pointer;
		// Storages with 50000 or more entries are not reused, and the same cap applies in
		// CheckIfProviderCanBeAttachedToItsStorage.
		var flagEveryThingIsOk =
			_lastStorageHolder != null &&
			_lastStorageHolder.Count < 50000 &&
			_lastStorageHolder.Last != null;
		if (flagEveryThingIsOk)
		{
			var lastTime = archProvider.GetVersion().Created.Time;
			var lastStorageTime = _lastStorageHolder.Last.Record.GetVersion().Volume.Time;
		    var lastStorageLastProviderFlag = true;
		    // A gap of more than ten minutes in either direction rejects the event: a 9-minute gap
		    // passes, an 11-minute gap fails.
		    if (((lastStorageTime - lastTime).TotalMinutes > 10d))
		        lastStorageLastProviderFlag = false;
            if (((lastTime - lastStorageTime).TotalMinutes > 10d))
				lastStorageLastProviderFlag = false;

			if (lastStorageLastProviderFlag)
			{
				_lastStorageHolder.AttachFile(provider);
				_dicOfProvidersReference[pKey] = _lastStorageHolder.Id;
				return true;
			}
		}
		return false;
	}

	private bool CheckIfProviderCanBeAttachedToItsStorage(FileAccessEvent provider)
	{
		var archProvider = provider.Record;
		// The limit is in minutes, to match TotalMinutes below.
		const double maxFileDeltaValue = 60 * 24; //1 min * 60 * 24 = 24h

		double bestFileDelta = Double.MaxValue;
		ChainCache bestStorage = null;
		foreach (var filesStorage in _filesStorages)
		{
			if (filesStorage.Count < 50000)
			{
				var time = filesStorage.First.Record.GetVersion().Created.Time;

				double timeDifference = archProvider.GetVersion().Created.Time.Subtract(time).TotalMinutes;
				// Only storages starting at or before the event count, and the smallest
				// non-negative gap wins. For example, starts at 08:00 and 11:00 with an event at
				// 12:00 give 240 and 60 minutes, so the 11:00 storage is chosen.
				if (timeDifference >= 0 && bestFileDelta > timeDifference)
				{
					bestFileDelta = timeDifference;
					bestStorage = filesStorage;
				}
			}
		}
		if (bestStorage != null && bestFileDelta < maxFileDeltaValue)
		{
			bestStorage.AttachFile(provider);
			_dicOfProvidersReference[provider.Pointer] = bestStorage.Id;
			return true;
		}
		return false;
	}

	public void AddFile(FileAccessEvent provider)
	{
		var pKey = provider.Pointer;
		var archProvider = provider.Record;
		// Length is subtracted before the lookup, so it is subtracted even when the Pointer has no
		// mapping.
		_sumOfSizeInMiB -= archProvider.GetVersion().Length;
		Guid providersGUID;
		if (!_dicOfProvidersReference.TryGetValue(pKey, out providersGUID))
			return;
		_dicOfProvidersReference.Remove(pKey);
		for (int tmpIndex = 0; tmpIndex < _filesStorages.Count; tmpIndex++)
		{
			var filesStorage = _filesStorages[tmpIndex];
			if (filesStorage.Id.Equals(providersGUID))
			{
				filesStorage.AddFile(provider);
				if (filesStorage.Count == 0)
					_filesStorages.RemoveAt(tmpIndex);
				break;
			}
		}

		// Re-sorting by the first entry's creation time restores the order that GetTimeValue and
		// the neighbour lookups walk through.
		_filesStorages.Sort(
			delegate(ChainCache storage1,
			         ChainCache storage2)
			{
				var firstTime1 =
					storage1.First.Record.GetVersion().Created.Time;
				return (firstTime1).CompareTo(storage2.First.Record.GetVersion().Created.Time);
			});
	}

	public FileAccessEvent FirstEntry { get { return _filesStorages.First().First; } }
	public FileAccessEvent LastEntry { get { return _filesStorages.Last().Last; } }
	public int TotalCount => _filesStorages.Sum(pair => pair.Count);

	public IEnumerable<FileAccessEvent> AllEntries { get { return _filesStorages.SelectMany(filesStorage => filesStorage.EnumerateForward); } }

    public IEnumerable<FileAccessEvent> EnumerateEntries
    {
        get
        {
            // Visits the last storage first and reads each storage in reverse, the mirror of
            // AllEntries.
            for (int i = _filesStorages.Count - 1; i >= 0; i--)
            {
                foreach (var provider in _filesStorages[i].EnumerateReverse)
                    yield return provider;
            }
        }
    }

	public long TotalLength { get { return _sumOfSizeInMiB; } }

    public FileAccessEvent GetParent(FileAccessEvent provider)
	{
		Guid storageId;
		if (!_dicOfProvidersReference.TryGetValue(provider.Pointer, out storageId))
			return AllEntries.FirstOrDefault(p => p.Record.GetVersion().Created.Time > provider.Record.GetVersion().Created.Time);
		int index = _filesStorages.FindIndex(pa => pa.Id.Equals(storageId));
		if (index >= 0)
		{
			var res = _filesStorages[index].GetParent(provider);
			if (res != null)
				return res;
			// If its own storage gives no parent, the first entry of the next non-empty storage is
			// returned.
			for (int i = index + 1; i < _filesStorages.Count; i++)
			{
				foreach (var p in _filesStorages[i].EnumerateForward)
				{
					return p;
				}
			}
		}
		return null;
	}

	public FileAccessEvent GetNextSibling(FileAccessEvent provider)
	{
		Guid storageId;
		if (!_dicOfProvidersReference.TryGetValue(provider.Pointer, out storageId))
			return EnumerateEntries.FirstOrDefault(p => p.Record.GetVersion().Created.Time < provider.Record.GetVersion().Created.Time);
		int index = _filesStorages.FindIndex(pa => pa.Id.Equals(storageId));
		if (index >= 0)
		{
			var res = _filesStorages[index].GetNextSibling(provider);
			if (res != null)
				return res;
			for (int i = index - 1; i >= 0; i--)
			{
				foreach (var p in _filesStorages[i].EnumerateReverse)
				{
					return p;
				}
			}
		}
		
		return null;
	}

	public bool HasFile(FileAccessEvent provider)
	{
		return _filesStorages.Any(filesStorage => filesStorage.HasFile(provider));
	}

	public void SetFileSize(FileAccessEvent provider, long size)
	{
		// Adds size to the running total that TotalLength reports.
		_sumOfSizeInMiB += size;
	}

	public bool TryGetFileTime(Guid id, out DateTime dateTime)
	{
		// MaxValue remains the result only when there are no storages, since each TryGetFileTime
		// call must assign the out value.
		dateTime = DateTime.MaxValue;
		foreach (var pair in _filesStorages)
		{
			if (pair.TryGetFileTime(id, out dateTime))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Gives the maximum gap in days, which clips spans in GetTimeValue and is passed to each new
	/// ChainCache.
	/// </summary>
	protected abstract double CalculateMaxHoleSizeInDays();
}
