/*
 * Searches a list of time ranges for one matching a time within a double tolerance, returning it
 * through an out parameter.
 */
using System;
using System.Collections.Generic;

internal interface IIntervalFinder
{
    bool FindInterval(List<IArchiveTimeRange> intervals, DateTime time, double tolerance, out IArchiveTimeRange interval);
}
