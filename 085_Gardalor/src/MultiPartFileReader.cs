/*
 * Declares a finder that picks the time range matching a given time within a tolerance, the
 * start-and-end range it works on, and a queue of such ranges.
 */
using System;
using System.Collections.Generic;
using Gardalor.NewArchive;

internal interface IRecordFinder
{
	Boolean FindRecord(List<ITimeRange> ranges, DateTime time, Double tolerance, out ITimeRange range);
}

internal interface ITimeRange
{
	System.DateTime Start { get; }
	System.DateTime End { get; }
}

internal interface IRecordQueue
{
	Boolean TryDequeue(out ITimeRange range);
	void Enqueue(ITimeRange range);
}
