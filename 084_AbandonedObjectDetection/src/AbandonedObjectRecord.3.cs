/*
 * Holds one detected object's bounding box, start time in ticks and object id; SourceId, Label and
 * State are left at defaults by both constructors.
 */
using System;
using System.Windows;
using AbandonedObject.Common;

public class AbandonedObjectRecord
{
    public Rect BoundingBox { get; private set; }
    public long Ticks;
    public Guid ObjectId;
    public Guid SourceId;
    public string Label;
    public AbanState State;

    /// <summary>
    /// Integer coordinates become a Rect and go to the main constructor.
    /// </summary>
    public AbandonedObjectRecord(int x, int y, int width, int height, long activeSince, Guid refId)
        : this(new Rect(x, y, width, height), activeSince, refId)
    {
    }

    public AbandonedObjectRecord(Rect boundingBox, long activeSinceUtcTicks, Guid refObjCommonGuid)
    {
        BoundingBox = boundingBox;
        Ticks = activeSinceUtcTicks;
        ObjectId = refObjCommonGuid;
    }

    public DateTime ToDateTime()
    {
        // The returned DateTime has Kind Unspecified, so callers treating Ticks as UTC must mark
        // that themselves.
        return new DateTime(Ticks);
    }
}
