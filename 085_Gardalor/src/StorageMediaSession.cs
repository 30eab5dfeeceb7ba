/*
 * Declares a pool of numbered slots and an index of record items looked up by drive or by file
 * handle, with separate calls to open and close a cursor.
 */
using System.Collections.Generic;
using MacroscopSDK;

internal interface ISlotPool
{
    int GetCount();
    bool CanAcquire(int index);
    bool TryRelease(int index);
}
internal interface IRecordIndex
{
    void SetRecordItem(ArchiveDrive id, RecordItem failedDownload);
    bool TryGetRecordItem(ArchiveFileHandle id, out RecordItem failedDownload);
    bool TryGetRecordItem(ArchiveDrive id, out RecordItem failedDownload);
    List<ThinningLayer> GetEntries(ArchiveFileHandle fileId);
    ArchiveCursor OpenCursor();
    void CloseCursor(ArchiveCursor transaction);
}
