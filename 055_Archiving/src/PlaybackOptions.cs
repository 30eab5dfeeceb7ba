/// <summary>
/// How the archive sync reader plays back: whether it may read ahead the frame links of a fast or I-frames-only
/// playback.
/// </summary>
public static class PlaybackOptions
{
	public static bool PreloadLinksEnabled = true;
}

/// <summary>
/// The playback speeds the archive readers tell apart: above FastSpeed a playback counts as fast (as the drivers'
/// archive providers count it).
/// </summary>
public static class SpeedLimits
{
	public const double FastSpeed = 2.0;
}

/// <summary>
/// How many frames a second an accelerated archive playback gives: more below 20x (long steps), fewer above.
/// </summary>
public static class StepSizeSource
{
	public static int GetLongTuplesInterationsCount()
	{
		return 10;
	}

	public static int GetShortTuplesInterationsCount()
	{
		return 5;
	}
}
