using System;

/// <summary>
/// Объект с идентификатором.
/// </summary>
public abstract class IdentifiedItem
{
    /// <summary>
    /// The identifier is fixed when the object is constructed and cannot be changed later.
    /// </summary>
    protected IdentifiedItem(Guid id)
    {
        Id = id;
    }


    public Guid Id { get; }
}
