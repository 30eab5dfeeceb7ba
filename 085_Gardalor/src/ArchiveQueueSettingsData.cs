/// <summary>
/// A fixed count and size in megabytes (the archive queue's limits, or a snapshot of queues summed with Add and
/// SetStorageStatus).
/// </summary>
internal class ArchiveQueueSettingsData : ArchiveIoStats
{
	private int _count;
	private int _sizeMegabytes;

	public ArchiveQueueSettingsData()
	{
	}

	public ArchiveQueueSettingsData(int count, int sizeMegabytes)
	{
		_count = count;
		_sizeMegabytes = sizeMegabytes;
	}

	public int GetCount()
	{
		return _count;
	}

	public int GetSizeMegabytes()
	{
		return _sizeMegabytes;
	}

	public void Add(ArchiveIoStats stats)
	{
		_count += stats.GetCount();
		_sizeMegabytes += stats.GetSizeMegabytes();
	}

	/// <summary>The storage's own write queue is counted in with the events queued for it.</summary>
	public void SetStorageStatus(ArchiveIoStats storageStatus)
	{
		Add(storageStatus);
	}
}
