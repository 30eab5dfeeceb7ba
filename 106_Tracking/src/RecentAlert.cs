/*
 * Wraps an alert event with its local creation time so the caller can drop it once more than two
 * seconds have passed.
 */
using System;
using Tracking.Common;

internal class RecentAlert
{
    private readonly DateTime _createdAt;
    private static readonly TimeSpan ExpirationTime = new TimeSpan(0, 0, 2);

    public RecentAlert(Gardalor.Analysis.TrackerNS.TrackAlertEvent ev)
    {
        _createdAt = DateTime.Now;
        Event = ev;
    }

    public bool IsExpired
    {
        get { return DateTime.Now - _createdAt > ExpirationTime; }
    }

    public Gardalor.Analysis.TrackerNS.TrackAlertEvent Event { get; }
}
