/*
 * Keeps a chunk count and byte total updated through Interlocked, and reports exceeding another
 * ArchiveIoStats when either the count or the whole megabytes is strictly larger.
 */
using Gardalor.NewArchive;
using System.Threading;

internal class ArchiveIoCounter : ArchiveIoStats
{
	private int _count;
	private long _sizeBytes;

	public int GetCount()
	{
		return _count;
	}

	public int GetSizeMegabytes()
	{
		// Truncates toward zero: 3,670,016 bytes is 3.5 MB and gives 3.
		return (int)(_sizeBytes / 1024.0 / 1024);
	}

	public bool ExceedsLimitOf(ArchiveIoStats a)
	{
		return this.GetCount() > a.GetCount() ||
			this.GetSizeMegabytes() > a.GetSizeMegabytes();
	}

	public void AddChunk(MediaChunk a)
	{
		Interlocked.Increment(ref _count);
		Interlocked.Add(ref _sizeBytes, a.GetSize());
	}

	public void RemoveChunk(MediaChunk a)
	{
		Interlocked.Decrement(ref _count);
		Interlocked.Add(ref _sizeBytes, -a.GetSize());
	}
}
