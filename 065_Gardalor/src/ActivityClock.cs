using System;

/// <summary>
/// Time checks of the client's archive workers (065's ArchiveSourceProvider, ArchiveSyncManager, ArchiveFragmentUtils).
/// </summary>
internal static class ActivityClock
{
	/// <summary>Whether timeoutMs has passed since startTick (an Environment.TickCount).</summary>
	public static bool IsExpired(int startTick, int timeoutMs)
	{
		return unchecked(Environment.TickCount - startTick) >= timeoutMs;
	}

	/// <summary>Whether intervalMs has passed since last (065's ArchiveSyncManager); if so, last becomes now.</summary>
	public static bool IsIntervalElapsed(DateTime now, ref DateTime last, double intervalMs)
	{
		if ((now - last).TotalMilliseconds < intervalMs)
			return false;
		last = now;
		return true;
	}

	/// <summary>The earlier of two times, a missing one left out (065's ArchiveFragmentUtils); null when both are.</summary>
	public static DateTime? MinNull(DateTime? first, DateTime? second)
	{
		if (!first.HasValue)
			return second;
		if (!second.HasValue)
			return first;
		return first.Value < second.Value ? first : second;
	}
}
