/*
 * Declares a writer that queues and deletes files, saves an archive index together with folder
 * snapshots, writes timed file links, resolves a stream key to a frame, flushes, and stops through
 * a wait bounded in milliseconds.
 */
using System.Collections.Generic;
using Gardalor.NewArchive;
using Archive;

internal interface IArchiveWriter
{
    void QueueFile(FileAccessEvent file);
    void DeleteFile(FileAccessEvent file);
    bool TerminateAndWait(int waitMs);
    bool TrySaveArchiveIndex(ArchiveIndex index, FolderSnapshot[] fileLinkses);
    bool TryGetFrame(ArchiveStreamKey file, out ServerIdName frame);
    void Flush();
    void WriteFileLinks(List<ValueWithTime<FileAccessEvent>> files, List<FolderSnapshot> snapshots, ArchiveIndex index);
}
