using System;

/// <summary>
/// The rate limit kept over the whole time since the count started rather than frame to frame: a frame passes while
/// fewer frames have passed than the rate allows for the time gone by, so uneven frame intervals do not bring the
/// rate below the one asked for.
/// </summary>
internal class AccurateFpsLimiter : FpsLimiter
{
	private DateTime? _start;
	private long _passed;

	public AccurateFpsLimiter(double fps)
		: base(fps)
	{
	}

	public override bool CanPerformDecodingFpsLimit(DateTime timestamp)
	{
		if (!_start.HasValue || timestamp < _start.Value)
		{
			StartCountDecodingFps(timestamp);
			return true;
		}
		if (_passed >= (timestamp - _start.Value).TotalSeconds * Fps + 1)
			return false;
		_passed++;
		return true;
	}

	public override void StartCountDecodingFps(DateTime timestamp)
	{
		_start = timestamp;
		_passed = 1;
	}
}
