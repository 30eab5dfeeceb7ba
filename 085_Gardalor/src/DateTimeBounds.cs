/*
 * Picks the later or earlier of two times; on a tie, b is returned.
 */
using System;

internal static class DateTimeBounds
{
	public static DateTime LaterOf(DateTime a, DateTime b)
	{
		return a > b ? a : b;
	}

	public static DateTime EarlierOf(DateTime a, DateTime b)
	{
		return a < b ? a : b;
	}
}
