/*
 * Identified item that also records the id of its group.
 */
using System;

internal class GroupedItem : IdentifiedItem
{
    public GroupedItem(Guid id, Guid groupId) : base(id)
    {
        GroupId = groupId;
    }


    public Guid GroupId { get; }
}
