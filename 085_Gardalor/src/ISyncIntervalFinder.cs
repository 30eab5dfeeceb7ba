/*
 * Declares picking one interval to sync from activity intervals, a current time and a margin.
 */
using System;
using System.Collections.Generic;

internal interface ISyncIntervalFinder
{
	bool TryFindInterval(List<ISyncInterval> activityIntervals, DateTime now, double marginMs, out ISyncInterval interval);
}
