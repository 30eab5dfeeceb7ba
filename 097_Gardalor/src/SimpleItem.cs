/*
 * Identified item carrying only its id, with no further data.
 */
using System;

internal class KeepAliveItem : IdentifiedItem
{
    public KeepAliveItem(Guid id) : base(id)
    {
    }
}
