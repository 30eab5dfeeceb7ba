/*
 * Bundles a report's inputs into read-only fields that the constructor sets once: a time range, an
 * aggregate flag and the channels to include.
 */
using System;
using System.Collections.Generic;

public class ReportRequest
{
    public readonly DateTime StartTime;
    public readonly DateTime EndTime;
    public readonly bool IsAggregate;
    /// <summary>
    /// Only the reference is read-only; the list itself can still change through it.
    /// </summary>
    public readonly List<ChannelDescription> Channels;

    public ReportRequest(DateTime startTime, DateTime endTime, bool isAggregate, List<ChannelDescription> channels)
    {
        StartTime = startTime;
        EndTime = endTime;
        IsAggregate = isAggregate;
        Channels = channels;
    }
}
