internal interface IIndexedFlagSet
{
    int GetCount();
    bool Contains(int index);
    bool HasSlot(int index);
}
