using System;

/// <summary>
/// The rate limit of the decoded pictures of a stream whose frames are all decoded (H.264 for small pictures): a key
/// frame (force) always passes and starts the count again; other frames pass at no more than 3.5 a second.
/// </summary>
internal class IntervalThrottle : FpsLimiter
{
	public IntervalThrottle()
		: base(3.5)
	{
	}

	public bool CanPerformDecodingFpsLimit(DateTime timestamp, bool force)
	{
		if (!force)
			return CanPerformDecodingFpsLimit(timestamp);
		StartCountDecodingFps(timestamp);
		return true;
	}
}
