/*
 * A read-only time span given by a start and an end DateTime.
 */
using System;

internal interface IArchiveTimeRange
{
    DateTime StartTime { get; }
    DateTime EndTime { get; }
}
