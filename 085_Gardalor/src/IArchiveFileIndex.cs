using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.NewArchive;

/// <summary>
/// Index of archive files and their time intervals, looked up by record key, channel and time.
/// </summary>
internal interface IArchiveFileIndex
{
    FileAccessEvent GetFileByKey(RecordKey key);
    /// <summary>
    /// Returns files positioned after the given position, limited to the listed storages.
    /// </summary>
    List<FileAccessEvent> GetFilesAfter(long position, List<IArchiveStorage> storages);
    void AddFile(FileAccessEvent file);
    void RemoveFile(FileAccessEvent file);
    void SetFileSize(FileAccessEvent file, long size);
    /// <summary>
    /// Search direction for the time lookup is set by the search type.
    /// </summary>
    FileAccessEvent FindFile(RecordKey key, DateTime time, SearchTypes searchType);
    FileAccessEvent GetNextFile(FileAccessEvent file);
    FileAccessEvent GetPreviousFile(FileAccessEvent file);
    IEnumerable<ArchiveDescriptionInfo> GetAllEntries();
    List<FileAccessEvent> GetAllFiles();
    List<RecordFragment> GetRecordFragments(RecordKey key, DateTime time);
    List<ArchiveDateTimeInterval> GetTimeIntervals(RecordKey key, DateTime from, DateTime to);
    /// <summary>
    /// Compacts the index.
    /// </summary>
    void Compact();
    void RemoveByChannel(RecordKey key);
    /// <summary>
    /// The Try methods report through the return value whether a time exists; the out value is
    /// meaningful only on true.
    /// </summary>
    bool TryGetLastTime(Guid channelId, out DateTime lastTime);
    bool TryGetStartTime(RecordKey key, out DateTime startTime);
}
