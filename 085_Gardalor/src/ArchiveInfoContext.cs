/*
 * Pairs an archive name with its Guid as a ContextBase-derived context object.
 */
using System;

public class ArchiveInfoContext : ContextBase
{
    public string ArchiveName;

    public Guid ArchiveId;

    public ArchiveInfoContext(string archiveName, Guid archiveId)
    {
        ArchiveName = archiveName;
        ArchiveId = archiveId;
    }
}
