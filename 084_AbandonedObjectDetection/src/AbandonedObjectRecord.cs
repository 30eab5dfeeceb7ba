/*
 * Describes one detected object. The constructor sets the bounding rectangle, a timestamp and an
 * alert id. Callers fill in the object id, label, state and zone fields later.
 */
using System;
using System.Windows;

public class AbandonedObjectRecord
{
    private Rect _boundingRect;
    public Rect BoundingRect
    {
        get => _boundingRect;
        private set => _boundingRect = value;
    }

    public long Timestamp;
    public Guid AlertId;
    public Guid ObjectId;
    public string Label;

    public AbandonedObject.Common.AbanState State;

    /// <summary>
    /// The Rect constructor throws ArgumentException for a negative width or height.
    /// </summary>
    public AbandonedObjectRecord(int x, int y, int width, int height, long timestamp, Guid alertId)
        : this(new Rect(x, y, width, height), timestamp, alertId) { }

    public AbandonedObjectRecord(Rect boundingRect, long timestamp, Guid alertId)
    {
        BoundingRect = boundingRect;
        Timestamp = timestamp;
        AlertId = alertId;
    }

    // The viewer's (100's visualiser) object: its id is the alert's, its zone the event's.
    public Guid Id => AlertId;
    public Guid ZoneId;
    public string ZoneName;

    public Rect GetRect() => BoundingRect;

    /// <summary>
    /// Reads Timestamp as DateTime ticks with unspecified kind. Values outside the DateTime range
    /// throw ArgumentOutOfRangeException.
    /// </summary>
    public DateTime ToDateTime()
    {
        return new DateTime(Timestamp);
    }
}
