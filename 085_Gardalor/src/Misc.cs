/*
 * Declares an index writer that attaches, detaches and saves archive files and file links, and
 * whose worker is started and later terminated with a wait limit in milliseconds. It also declares
 * a disposable searcher that begins a search at a time and exposes the current file.
 */
using System;
using System.Collections.Generic;
using Gardalor.NewArchive;
using Archive;

internal interface IArchiveIndexWriter
{
    void AttachNode(ArchiveFile archiveFile);
    void DetachNode(ArchiveFile archiveRecord);
    bool TerminateAndWait(int waitMs);
    bool TrySaveArchiveIndex(ArchiveIndex index, ArchiveFileLink[] fileLinkses);
    bool TryGetFolder(ArchiveRecordKey record, out GuidPairRecord folder);
    void StartWorker();
    void WriteIndexEntries(List<ValueWithTime<ArchiveFile>> records, List<ArchiveFileLink> fileLinks, ArchiveIndex index);
}
internal interface IArchiveSearcher : IDisposable
{
    ArchiveFile Current { get; }
    IFrameWriter BeginSearch(DateTime time, SearchTypes searchType, bool prevOptimizeIndex);
    ArchiveFileLink GetFileLinks();
}
