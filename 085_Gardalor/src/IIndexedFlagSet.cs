internal interface IIndexedFlagSet
{
    System.Guid DriveId { get; }
    bool IsFinished { get; }
    int GetCount();
    bool Contains(int index);
    bool HasSlot(int index);
}
