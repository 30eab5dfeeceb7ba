/*
 * Groups a start time, an end time and their detection-zone entries. The readonly fields stop
 * reassignment only. The list reference is stored as passed, so its contents can still change
 * through any shared reference.
 */
using System;
using System.Collections.Generic;

public class QueueReportPeriod {
    public readonly System.DateTime StartTime;
    public readonly System.DateTime EndTime;
    public readonly System.Collections.Generic.List<DetectionZoneDescription> Entries;

    public QueueReportPeriod(System.DateTime startTime, System.DateTime endTime, System.Collections.Generic.List<DetectionZoneDescription> entries) {
        StartTime = startTime;
        EndTime = endTime;
        Entries = entries;
    }
}
