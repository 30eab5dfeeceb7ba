/*
 * Formats its start and end times as an RTSP clock range, each written as yyyyMMddTHHmmss.ffff
 * followed by a literal Z.
 */
using System;

internal class ClockRange : IPlayRange
{
	private readonly DateTime _timeStart;
	private readonly DateTime _timeSrart;

	public ClockRange(DateTime start, DateTime end)
	{
		_timeStart = start;
		_timeSrart = end;
	}

	public string FormatRange()
	{
		return
			String.Format("clock={0:yyyyMMddTHHmmss.ffffZ}-{1:yyyyMMddTHHmmss.ffffZ}",
			              _timeStart, _timeSrart);

	}
}
