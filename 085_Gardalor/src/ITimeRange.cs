/*
 * Contract for an interval with start and end DateTime values.
 */
using System;

interface ITimeRange
{
	DateTime StartTime { get; }

	DateTime EndTime { get; }
}
