/*
 * Names a clock range as "clock=" plus the start and end times, each to ten-thousandths of a
 * second, joined by a hyphen.
 */
using System;

internal class ClockRangeNameProvider:INameProvider {
	private readonly DateTime _start;
	private readonly DateTime _end;
	public ClockRangeNameProvider(DateTime start, DateTime end) {
		_start = start;
		_end = end;
	}
	public string GetName() {
		return $"clock={_start:yyyyMMddTHHmmss.ffffZ}-{_end:yyyyMMddTHHmmss.ffffZ}";
	}
}
