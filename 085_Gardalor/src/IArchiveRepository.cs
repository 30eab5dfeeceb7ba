/*
 * Declares the contract for an archive repository that reads and saves archive index state and
 * browses archive identifiers. The overloads take an IndexRequest, an ArchiveIndexState or an
 * ArchiveIndexEntry. The read overloads return an IReadableStream and the save overloads return an
 * IRandomAccessStream. The browse members narrow step by step: storage types for a storage id,
 * then entries for a type, then archive ids for an entry, then child ids under one content
 * archive.
 */
using Gardalor.NewArchive;
using System;
using System.Collections.Generic;

internal interface IArchiveRepository
{
    DateTime GetCreationDate(IndexRequest connectionString);
    IReadableStream GetArchiveInfo(IndexRequest connectionString);
    IReadableStream GetArchiveInfo(ArchiveIndexState connectionString);
    IRandomAccessStream SaveArchiveState(IndexRequest connectionString, long version, bool migrationIsActual);
    IRandomAccessStream SaveArchiveState(ArchiveIndexState connectionString, long version);
    IRandomAccessStream SaveArchiveState(ArchiveIndexEntry connectionString, long version);
    bool TryGetArchiveStatus(IndexRequest connectionString, out bool migrationIsActual);
    bool IsArchiveAvailable(ArchiveIndexState connectionString);
    bool IsArchiveReady(ArchiveIndexEntry connectionString);
    bool TryGetFreeSpace(out long version);
    bool AreContentArchivesExists(ArchiveContainer dbFile, Guid driveId);
    IEnumerable<Guid> GetArchiveIds();
    IEnumerable<ArchiveTypes> GetContentArchiveStorageTypes(Guid databaseStorageId);
    IEnumerable<ContentArchiveStorageUnit> GetArchiveEntries(Guid databaseStorageId, ArchiveTypes archiveType);
    IEnumerable<Guid> GetArchiveIdsByEntry(Guid databaseStorageId, ArchiveTypes archiveType, ContentArchiveStorageUnit archiveYear);
    IEnumerable<Guid> GetChildArchiveIds(Guid databaseStorageId, ArchiveTypes archiveType, ContentArchiveStorageUnit archiveYear, Guid contentArchiveId);
    IEnumerable<Guid> GetActiveArchiveIds();
    IEnumerable<Guid> GetRelatedArchiveIds(Guid databaseStorageId);
}
