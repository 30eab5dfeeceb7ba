/*
 * Declares one storage's read side and its maintenance. Timestamps, frame streams and sample reads
 * are addressed by ArchiveStreamKey, ServerIdName or FolderKey. A group of Guid-returning
 * enumerations walks channels, then their archive types, media ranges and id sets. Free space and
 * folder deletion report success through bool returns, and StorageDrive exposes the drive behind
 * it.
 */
using System;
using System.Collections.Generic;
using Gardalor.NewArchive;

internal interface IArchiveStorage
{
    DateTime GetTimestamp(ArchiveStreamKey file);
    IFrameStream OpenStream(ArchiveStreamKey file);
    IFrameStream OpenStream(ServerIdName frame);
    /// <summary>
    /// Only the ArchiveStreamKey overload takes the extra bool flag; the other ReadSamples
    /// overloads take just the offset.
    /// </summary>
    IDataStream ReadSamples(ArchiveStreamKey file, long offset, bool flag);
    IDataStream ReadSamples(ServerIdName frame, long offset);
    IDataStream ReadSamples(FolderKey folder, long offset);
    bool TryReadFlag(ArchiveStreamKey file, out bool flag);
    bool IsAvailable(ServerIdName frame);
    bool IsValid(FolderKey folder);
    bool TryGetFreeSpaceInBytes(out long size);
    bool TryDeleteFolder(ArchiveMediaDescriptionKey key, Guid id);
    IEnumerable<Guid> GetChannelIds();
    IEnumerable<ArchiveTypes> GetArchiveTypes(Guid channelId);
    IEnumerable<MediaTypeCode> GetArchiveRanges(Guid channelId, ArchiveTypes archiveType);
    IEnumerable<Guid> GetIdsBefore(Guid channelId, ArchiveTypes archiveType, MediaTypeCode code);
    /// <summary>
    /// Unlike GetIdsBefore, this adds a lastId bound to the same channel, type and code filter.
    /// </summary>
    IEnumerable<Guid> GetIdsBetween(Guid channelId, ArchiveTypes archiveType, MediaTypeCode code, Guid lastId);
    IEnumerable<Guid> GetFolders();
    IEnumerable<Guid> GetIdsForChannel(Guid channelId);
    Gardalor.NewArchive.StorageDriveInfo StorageDrive { get; }
}
