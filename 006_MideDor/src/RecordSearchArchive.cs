/*
 * Builds the record search request URL, with the range converted from UTC into the given time
 * zone.
 */
using Gardalor.RealTimeFrameProviding;
using System;

public class RecordSearchArchive : ArchiveFragmentReader3
{
	public RecordSearchArchive(ConnectionParameters connParams)
		: base(connParams)
	{
	}

	internal override string BuildRecordSearchUrl(DateTime startTimeUtc, DateTime endTimeUtc, TimeZoneInfo timeZone)
	{
		DateTime utcbBegin = TimeZoneInfo.ConvertTimeFromUtc(startTimeUtc, timeZone);
		DateTime utcEnd = TimeZoneInfo.ConvertTimeFromUtc(endTimeUtc, timeZone);

		// The invariant culture keeps the slashes and colons literal instead of using the local
		// date and time separators.
		string command = string.Format(System.Globalization.CultureInfo.InvariantCulture, "/LAPI/V1.0/Channel/0/Media/RecordSearch?Begin={0:yyyy/MM/dd HH:mm:ss}&End={1:yyyy/MM/dd HH:mm:ss}",
			utcbBegin,
			utcEnd);

		return command;
	}
}
