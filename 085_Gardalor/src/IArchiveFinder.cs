/*
 * Contract that picks one range from a list, given a time and tolerance.
 */
using System;
using System.Collections.Generic;

interface IArchiveFinder
{
	bool TryFindArchive(List<ITimeRange> ranges, DateTime time, double tolerance, out ITimeRange result);
}
