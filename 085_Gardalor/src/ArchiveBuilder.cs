using System;
using Gardalor.NewArchive;

internal static class ArchiveBuilder
{
    public static FileAccessEvent CreateFileEvent (ChannelUsage description,StorageDriveInfo storageDriveInfo, RotatingSessionId iwd, ILinkTable callbacks)
    {
        // Without a running session, the channel and group ids are fresh random guids, so the file
        // links to no earlier record.
        var makeInfo = description.Channel.Session != null;
        var channelId = makeInfo
            ? description.Channel.Session.Record.Identity.FileId
            : Guid.NewGuid();
        var groupId = makeInfo
            ? description.Channel.Session.Record.Header.Id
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


        // Advances the group id sequence for primary or secondary stream; each call yields the
        // next id.
        var fileservice = iwd.NextGroupId(description.Channel.IsSecondary);
        //Creating ContextHeader 
        StreamKey contextheader = new StreamKey(description.Channel.Owner.Key,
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
                (ArchiveFileInfo)
                ArchiveRecord.FromNative(fileToken),
                fileToken
                );
        return fileEvent;
    }

}
