/*
 * Holds one detected object's bounding rectangle, raw timestamp ticks and track id; source,
 * description and state stay public and settable.
 */
using System;
using System.Windows;

public class AbandonedObjectRecord
{
    public Rect Bounds { get; private set; }
    public long TimestampTicks;
    public Guid TrackId;
    public Guid SourceId;
    public string Description;
    public AbandonedObject.Common.AbanState State;

    /// <summary>
    /// Forwards to the Rect overload; Rect rejects negative width or height.
    /// </summary>
    public AbandonedObjectRecord(int x, int y, int width, int height, long timestampTicks, Guid trackId) :
        this(new Rect(x, y, width, height), timestampTicks, trackId)
    {
    }

    public AbandonedObjectRecord(Rect bounds, long timestampTicks, Guid trackId)
    {
        Bounds = bounds;
        TimestampTicks = timestampTicks;
        TrackId = trackId;
    }

    /// <summary>
    /// The result has Unspecified kind; ticks outside the DateTime range throw.
    /// </summary>
    public DateTime ToDateTime()
    {
        return new DateTime(TimestampTicks);
    }
}
