using System;

/// <summary>
/// Lets a subscriber's decoded frames through at no more than its decoding rate (frames a second): a frame passes
/// when a whole frame interval has gone by since the last frame that passed. A time earlier than the last one (the
/// stream was restarted or moved back) starts the count again.
/// </summary>
internal class FpsLimiter
{
	protected double Fps;
	private DateTime? _lastPassed;

	public FpsLimiter(double fps)
	{
		Fps = fps;
	}

	/// <summary>
	/// Changes the rate; the frame last let through stays the one the next interval counts from.
	/// </summary>
	public void SetFps(double fps)
	{
		Fps = fps;
	}

	public virtual bool CanPerformDecodingFpsLimit(DateTime timestamp)
	{
		if (_lastPassed.HasValue && timestamp >= _lastPassed.Value &&
		    (timestamp - _lastPassed.Value).TotalSeconds < 1.0 / Fps)
			return false;
		_lastPassed = timestamp;
		return true;
	}

	/// <summary>
	/// Starts the count again from a frame let through outside the limit.
	/// </summary>
	public virtual void StartCountDecodingFps(DateTime timestamp)
	{
		_lastPassed = timestamp;
	}
}
