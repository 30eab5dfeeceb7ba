using System;
using System.Threading;

/// <summary>
/// Spaces frames sent one after another by a portion's length: InsertDelay waits out what is left of the portion
/// after the time already spent (SetIdleIntervalMs), then the next portion begins.
/// </summary>
class DelayMaker
{
	private readonly int _portionMs;
	private int _spentMs;

	public DelayMaker(int portionMs)
	{
		_portionMs = portionMs;
	}

	public void SetIdleIntervalMs(int spentMs)
	{
		_spentMs = spentMs;
	}

	public void InsertDelay()
	{
		var wait = _portionMs - _spentMs;
		_spentMs = 0;
		if (wait > 0)
			Thread.Sleep(wait);
	}
}
