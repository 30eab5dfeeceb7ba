using System;
using System.Threading;

/// <summary>
/// Counts the holders of a shared-memory block and runs the block's end action (giving the block back) once, when
/// the last holder lets go.
/// </summary>
internal sealed class NotifyEnd
{
	private readonly Action _onEnd;
	private int _holders;

	public NotifyEnd(Action onEnd)
	{
		_onEnd = onEnd ?? throw new ArgumentNullException(nameof(onEnd));
	}

	public void AddRef()
	{
		Interlocked.Increment(ref _holders);
	}

	public void Release()
	{
		if (Interlocked.Decrement(ref _holders) == 0)
			_onEnd();
	}
}
