/// <summary>
/// A count of queued archive items and their size: the archive's queue limits (ArchiveQueueSizeCalculator) and
/// its queue state (ArchiveIoCounter, ArchiveManager2.GetQueueStatistics) take this form.
/// </summary>
public interface ArchiveIoStats
{
	int GetCount();

	int GetSizeMegabytes();
}
