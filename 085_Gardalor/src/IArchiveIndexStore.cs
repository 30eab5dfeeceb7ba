/*
 * Declares adding, removing and taking archive indexes, singly and as a list.
 */
using Archive;
internal interface IArchiveIndexStore
{
    void AddIndex(ArchiveIndex index);
    bool TryTakeIndexes(out ArchiveIndex index, out System.Collections.Generic.List<ArchiveIndex> indexes);
    void RemoveIndex(ArchiveIndex index);
}
