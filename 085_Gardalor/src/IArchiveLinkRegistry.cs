/*
 * Declares a registry that links record Guids to archive file handles, with add, remove and a
 * read-only lookup of the handles linked to one record.
 */
using System;
using System.Collections.ObjectModel;

internal interface IArchiveLinkRegistry
{
    void AddFileLink(Guid recordId, ArchiveFileHandle fileId);
    void RemoveFileLink(Guid recordId, ArchiveFileHandle fileId);
    ReadOnlyCollection<ArchiveFileHandle> GetLinkedHandles(Guid recordId);
}
