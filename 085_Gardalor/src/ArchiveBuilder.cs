using System;
using Gardalor.NewArchive;
using ArchiveTimestamp = ChunkTimeKey; // a record's time and position in its file, under its built name

internal static class ArchiveBuilder
{
    public static FileAccessEvent CreateFileEvent (ChannelUsage description,StorageDriveInfo storageDriveInfo, RotatingSessionId iwd, ILinkTable callbacks)
    {
        // Without a running session, the channel and group ids are fresh random guids, so the file
        // links to no earlier record.
        var makeInfo = description.Channel.Session != null;
        var channelId = makeInfo
            ? description.Channel.Session.Record.GetVersion().FileId
            : Guid.NewGuid();
        var groupId = makeInfo
            ? description.Channel.Session.Record.GetVersion().VolumeId
            : Guid.NewGuid();
        var fileId = Guid.NewGuid();
        //Сами выставляем время создания файла
        //Внутри библиотеки не реализовано копирование медиаконтекста(протобафа), поэтому
        //копируем заранее чтобы разные объекты БД на разные объекты
        var cTime = description.Channel.Owner.Timestamp;
        // Begin and end are separate objects built from the same owner time, so the new file
        // starts with zero length in time.
        var fileBeginTime = new ArchiveTimestamp(cTime, 0);
        var fileEndTime = new ArchiveTimestamp(cTime, 0);

        var videoMediaContext = new FileIdentity(
            fileBeginTime,
            fileEndTime,
            description.UsedBytes,
            groupId,
            fileId,
            description.Channel.Parameters
            );


        // The folder id of the drive's rotating sequence for the stream; a forced context takes a
        // new one.
        var fileservice = iwd.GetId(description.Channel.IsSecondary);
        //Creating ContextHeader 
        ArchiveStreamKey contextheader = new ArchiveStreamKey(description.Channel.Owner.Key,
                                                      storageDriveInfo.DriveId,
                                                      fileservice,
                                                      channelId);

        // The new file starts with empty timestamp and range lists.
        FolderSnapshot frameSizeAndBitmask = new FolderSnapshot(new ArchiveTimestamp[0], new DateRange[0]);

        //Создаем файл
        var fileToken = ArchiveRecord.AllocateNative(contextheader,
            FileStatuses.WritingAndReading, videoMediaContext);
        //Добавляем ему разрешение
        callbacks.SetLinks(fileToken, frameSizeAndBitmask);

        var fileEvent =
            new FileAccessEvent(
                ArchiveRecord.FromNative(fileToken),
                fileToken
                );
        return fileEvent;
    }

}
