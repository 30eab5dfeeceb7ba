using System;

internal class SimpleItem : IdentifiedItem
{
    /// <summary>
    /// This adds nothing to the base class beyond making it concrete.
    /// </summary>
    public SimpleItem(Guid id) : base(id)
    {
    }
}
