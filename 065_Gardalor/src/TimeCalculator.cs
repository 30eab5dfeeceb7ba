using System;

/// <summary>
/// Time arithmetic of the client's archive sync (065's ArchiveSyncManager).
/// </summary>
internal static class TimeCalculator
{
	/// <summary>time + span, held at DateTime.MinValue/MaxValue instead of overflowing.</summary>
	public static DateTime SafeAdd(DateTime time, TimeSpan span)
	{
		if (span.Ticks > 0 && DateTime.MaxValue.Ticks - time.Ticks < span.Ticks)
			return DateTime.MaxValue;
		if (span.Ticks < 0 && time.Ticks - DateTime.MinValue.Ticks < -span.Ticks)
			return DateTime.MinValue;
		return time.Add(span);
	}
}
