/*
 * Acts as a date queue that always hands out one range spanning its current bounds; the owner
 * updates the bounds between dequeues.
 */
using Gardalor.Archiving.ExternalSync;
using System;

class SyncWindow : IDisposable, IDateQueue
{
	private DateTime _minStartTime;
	private DateTime _maxEndTime;

	public DateTime MinStartTime
	{
		get { return _minStartTime; }
		set { _minStartTime = value; }
	}

	public DateTime MaxEndTime
	{
		get { return _maxEndTime; }
		set { _maxEndTime = value; }
	}

	public SyncWindow(DateTime minStartTime, DateTime maxEndTime)
	{
		MinStartTime = minStartTime;
		MaxEndTime = maxEndTime;
	}

	public void Reset()
	{
	}

	public bool TryDequeue(out IArchiveTimeRange archiveInterval)
	{
		// The queue is never empty: each call builds a new SyncInterval, and Enqueue has no effect
		// on what comes out.
		archiveInterval = new SyncInterval(MinStartTime, MaxEndTime);
		return true;
	}

	public void Enqueue(IArchiveTimeRange archiveInterval)
	{
	}

	public void Dispose()
	{
	}
}
