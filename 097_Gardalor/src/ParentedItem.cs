/*
 * Identified item tied to a parent, with a second linked id and an integer order value.
 */
using System;

internal class ParentedItem : IdentifiedItem
{
    public ParentedItem(Guid id, Guid parentId, Guid linkedId, int order) : base(id)
    {
        ParentId = parentId;
        LinkedId = linkedId;
        Order = order;
    }


    public Guid ParentId { get; }


    public Guid LinkedId { get; }


    public int Order { get; }
}
