/*
 * Holds a frame source id and a set of change handlers that any thread can add to or remove from
 * without a lock. Accepts rejects every frame, and Dispose drops all handlers.
 */
using System;
using System.Threading;

/// <summary>
/// Хэндл клиента декодирования
/// </summary>
class FrameSourceNotifier : IDisposable, IFrameSubscriber
{
	private Action _changed;

	public Guid FrameSrcId => _sourceId;

	private readonly Guid _sourceId;
	
	public FrameSourceNotifier(Guid srcId)
	{
		_sourceId = srcId;
	}

	/// <summary>
	/// Подписаться на изменения
	/// </summary>
	public void SubscribeChanged(Action handler)
	{
		// If another thread swaps the list between the read and the exchange, the combine is
		// redone on the newer value, so no concurrent subscription is lost.
		Action current;
		Action updated;
		do
		{
			current = _changed;
			updated = (Action)Delegate.Combine(current, handler);
		}
		while (Interlocked.CompareExchange(ref _changed, updated, current) != current);
	}

	/// <summary>
	/// Отписаться от изменений
	/// </summary>
	public void UnsubscribeChanged(Action handler)
	{
		// Same retry loop; removing a handler that is not subscribed leaves the list as it was.
		Action current;
		Action updated;
		do
		{
			current = _changed;
			updated = (Action)Delegate.Remove(current, handler);
		}
		while (Interlocked.CompareExchange(ref _changed, updated, current) != current);
	}
	
	#region Реализация IFrameSubscriber

	public bool Accepts(IConsumerFilter receivedFrame)
	{
		return false;
	}

	#endregion // интерфейс IFrameSubscriber

	#region Реализация IDisposable

    /// <see cref="IDisposable.Dispose"/>
	public void Dispose()
	{
		_changed = null;
	}

	#endregion

}
