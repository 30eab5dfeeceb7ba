using System;

/// <summary>
/// Time checks of the client's archive workers (065's ArchiveSourceProvider): whether a time span counted from a
/// process tick (Environment.TickCount) has passed.
/// </summary>
internal static class ActivityClock
{
	public static bool IsExpired(int startTick, int timeoutMs)
	{
		return unchecked(Environment.TickCount - startTick) >= timeoutMs;
	}
}
