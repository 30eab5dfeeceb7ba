/*
 * Converts Unix seconds to a DateTime counted from the 1970 epoch.
 */
using System;

internal class TimeConverter
{
	public static DateTime UnixSecondsToDateTime(double seconds)
	{
		var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
		return dateTime.AddSeconds(seconds);
	}
}
