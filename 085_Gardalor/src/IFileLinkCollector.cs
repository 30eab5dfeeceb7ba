/*
 * Collects file records and returns those after a position across the given storages.
 */
using System.Collections.Generic;

internal interface IFileLinkCollector
{
    void AddFile(FileAccessEvent file);
    List<FileAccessEvent> GetFilesAfter(long position, List<IArchiveStorage> storages);
}
