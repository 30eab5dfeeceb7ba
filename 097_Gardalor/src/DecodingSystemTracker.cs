using System;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.Util;

/// <summary>
/// Фабрика системы декодирования (без кеширования)
/// Использует разделяемую память и мутекс
/// для передачи раскодированных изображений
/// </summary>
class DecodingSystemTracker : IDisposable, IDecodingSystemFactory
{
	/// <summary>
	/// Создать систему декодирования, которая вкладывается 
	/// в системы ниже по иерархии
	/// </summary>
	public _5uvAWLseQESCapDyy4keMypkXwN CreateDecodingSystem(ChannelStreamTypes streamType
		, System.Guid srcId, int maxRawFramesInQueue, RotationModes rotationMode
		, DecodingSubscriber subscriber)
	{
		var decodingSystem = new SharedMemoryDecodingSystem(streamType, srcId
            , maxRawFramesInQueue, rotationMode);

	    // Counted when created; OnDecodingFinished lowers the count, and Dispose waits until it
	    // reaches zero.
	    Interlocked.Increment(ref _activeSystemsCount);
	    decodingSystem._92TSDnBFTCKCxOl9hNt5aKIYa2w += OnDecodingFinished;

		return decodingSystem;
	}

	private readonly AutoResetEvent _systemFinishedEvent
        = new AutoResetEvent(false);

    public void Dispose()
    {
        var time = Environment.TickCount;
        while (_activeSystemsCount != 0)
		{
			// Gives up after about 5000 ms and logs the systems still running instead of blocking
			// forever.
			if (ArrayComparer._gp6UlwPiqLpvIb6czWxCW0NWuHc(time, 5000d))
			{
				AppLogger._AoIdFQn9XzpOTOspFNJKaAQeZwL(
					"Не дождались завершения всех систем декодирования через разделяемую память");
				break;
			}

			// Pumps dispatcher messages so systems that finish on the UI thread can raise their
			// event while Dispose waits.
			DispatcherHelper.DoEvents();
			// The event speeds up the wait; the 100 ms timeout still rechecks the count if a
			// signal is missed.
			_systemFinishedEvent.WaitOne(100);
		}
    }

	private int _activeSystemsCount;

	/// <summary>
	/// Обработчик события окончания непрерывного декодирования
	/// </summary>
	private void OnDecodingFinished(object sender, System.EventArgs args)
	{
	    // Each finished system lowers the count once; a second finish event from the same system
	    // would drive the count below the number still running.
	    Interlocked.Decrement(ref _activeSystemsCount);
		_systemFinishedEvent.Set();
	}
}
