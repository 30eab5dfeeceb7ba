/*
 * Holds a list of track ids with an owner id and an arbitrary tag; the constructor keeps the
 * caller's list reference without copying it.
 */
using System;
using System.Collections.Generic;

public class TrackedIdentity
{
    public readonly List<Guid> trackIds;
    public readonly Object tag;
    public readonly Guid ownerId;

    public TrackedIdentity(List<Guid> trackIds, Object tag, Guid ownerId)
    {
        this.trackIds = trackIds;
        this.tag = tag;
        this.ownerId = ownerId;
    }
}
