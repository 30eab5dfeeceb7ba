/// <summary>
/// An index-addressed set tied to a drive Guid, with a count, membership and slot checks, and a
/// finished flag.
/// </summary>
internal interface IIndexedFlagSet
{
    System.Guid DriveId { get; }
    int GetCount();
    bool Contains(int index);
    bool HasSlot(int index);
    bool IsFinished { get; }
}
