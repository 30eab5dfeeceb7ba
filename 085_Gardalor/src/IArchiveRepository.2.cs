/*
 * Declares read access to stored archive records, covering their times, byte readers and search
 * streams, plus queries over an id hierarchy of archive types, subtypes, children and descendants.
 */
using System;
using System.Collections.Generic;
using Gardalor.NewArchive;

internal interface IArchiveRepository
{
    DateTime GetRecordTime(ArchiveRecordKey record);
    IByteReader GetLocation(ArchiveRecordKey record);
    IByteReader GetLocation(GuidPairRecord folder);
    /// <summary>
    /// Each search stream starts at a byte position, and only this record overload also takes a
    /// direction flag.
    /// </summary>
    IArchiveStream OpenSearch(ArchiveRecordKey record, long position, bool forward);
    IArchiveStream OpenSearch(GuidPairRecord folder, long position);
    IArchiveStream OpenSearch(ArchiveSegment segment, long position);
    bool TryReadFlag(ArchiveRecordKey record, out bool flag);
    bool IsFolder(GuidPairRecord folder);
    bool IsSegmentOpen(ArchiveSegment segment);
    bool TryGetTotalBytes(out long totalBytes);
    bool IsOnDrive(ArchiveDrive drive, Guid id);
    IEnumerable<Guid> GetAllIds();
    IEnumerable<ArchiveTypes> GetArchiveTypes(Guid id);
    IEnumerable<ArchiveSubtype> GetSubtypes(Guid id, ArchiveTypes archiveType);
    IEnumerable<Guid> GetChildIds(Guid id, ArchiveTypes archiveType, ArchiveSubtype subtype);
    /// <summary>
    /// Descendant lookup takes a child id on top of the type and subtype that child lookup uses.
    /// </summary>
    IEnumerable<Guid> GetDescendantIds(Guid id, ArchiveTypes archiveType, ArchiveSubtype subtype, Guid childId);
    IEnumerable<Guid> GetRootIds();
    IEnumerable<Guid> GetIdsByDrive(Guid driveId);
}
