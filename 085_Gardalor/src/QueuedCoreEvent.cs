using System;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// An event waiting in the archive's events queue: the channel it came from and its time, read when the archive's
/// worker takes it (ArchiveManager2's events queue).
/// </summary>
public interface IQueuedEvent
{
	Guid ChannelId { get; }

	DateTime EventTime { get; }
}

/// <summary>
/// A server event queued for the archive's events database (ArchiveManager2.WriteEventAsync queues it, the archive's
/// worker saves it and lets it go).
/// </summary>
public sealed class QueuedCoreEvent : IQueuedEvent, IDisposable
{
	private CoreEvent _coreEvent;

	public QueuedCoreEvent(CoreEvent coreEvent)
	{
		_coreEvent = coreEvent;
	}

	/// <summary>The queued event (null once let go).</summary>
	public CoreEvent CoreEvent
	{
		get { return _coreEvent; }
	}

	Guid IQueuedEvent.ChannelId
	{
		get { return _coreEvent.ChannelId; }
	}

	DateTime IQueuedEvent.EventTime
	{
		get { return _coreEvent.RawEvent.EventTime; }
	}

	/// <summary>Lets the event go once the worker is done with it.</summary>
	public void Dispose()
	{
		_coreEvent = null;
	}
}
