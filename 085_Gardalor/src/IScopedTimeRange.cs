/*
 * A disposable scope whose end time is set from a nullable DateTime, and which reports whether it
 * has expired.
 */
using System;

internal interface IScopedTimeRange : IDisposable
{
    void SetEndTime(DateTime? endTime);

    bool Expired { get; }
}
