/*
 * Chooses the span to sync from the first one or two activity intervals, returning false when the
 * list is empty or a single interval is still too young.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving.ExternalSync;

internal class SyncIntervalFinder : ISyncIntervalFinder
{
	public bool TryFindInterval(List<ISyncInterval> activityIntervals, DateTime now, double marginMs, out ISyncInterval interval)
	{
		if (activityIntervals == null)
		{
			throw new ArgumentNullException("itervalsWhenActivity");
		}
		interval = null;
		if (activityIntervals.Count > 0)
		{
			ISyncInterval first = activityIntervals[0];
			if (activityIntervals.Count == 1)
			{
				// With marginMs 1000, now must be more than 2 s past Start; now at Start + 3 s
				// yields Start to Start + 2 s, which keeps one margin away from now.
				if (now > first.Start.AddMilliseconds(marginMs * 2.0))
				{
					interval = new SyncInterval(first.Start, now.AddMilliseconds(0.0 - marginMs));
				}
			}
			else
			{
				ISyncInterval second = activityIntervals[1];
				// With two or more intervals the span runs from the first Start to the second End;
				// any later intervals are ignored.
				interval = new SyncInterval(first.Start, second.End);
			}
		}
		return interval != null;
	}
}
