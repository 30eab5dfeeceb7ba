/*
 * Prepares a folder on one drive by writing an index of its file ids, unless an index file already
 * exists at the built path. IsReady collects the folder's ids from the drive into a
 * GuidArrayRecord and serializes it into a buffer of its declared size. It then writes the buffer
 * to the stream that ReadSamples returns. IsValid defers to the drive.
 */
using System;
using System.IO;
using System.Linq;

internal class DriveWorkerStarterDummy : ISequenceFilter
{
    private readonly DriveArchiveStore _drive;

    internal DriveWorkerStarterDummy(DriveArchiveStore drive)
    {
        if (drive == null)
        {
            throw new ArgumentNullException(nameof(drive));
        }
        _drive = drive;
    }

    public bool IsReady(FolderKey mediaDescription)
    {
        try
        {
            // An existing index file makes IsReady return false; if the existence check throws, it
            // is only logged and the write is still attempted.
            if (File.Exists(ArchivePathBuilder.BuildFilePath(mediaDescription, _drive.StorageDrive.StoragePath)))
            {
                return false;
            }
        }
        catch (Exception ex)
        {
            ArchiveLogs.ErrorLogger.LogInfoException(ex, "Не удалось проверить наличие уже существующего индекса для папки.");
        }

        var fileIndex = GetFileIndex(mediaDescription);
        // A folder with no ids writes nothing and counts as ready.
        if (fileIndex.Guids.Length == 0)
        {
            return true;
        }

        try
        {
            using (var fileStream = _drive.ReadSamples(fileIndex.Child, fileIndex.SerializedSize))
            {
                // The buffer length is the record's SerializedSize, the same size passed when the
                // stream was opened.
                var data = new byte[fileIndex.SerializedSize];
                BinarySerializer.Write(fileIndex, data, 0);
                fileStream.Write(data, 0, data.Length);
            }
        }
        catch (Exception ex)
        {
            ArchiveLogs.ErrorLogger.LogInfoException(ex, string.Format("Не удалось сохранить индекс для папки с архивными файлами на диск."));
            return false;
        }

        return true;
    }

    public bool IsValid(FolderKey mediaDescription)
    {
        return _drive.IsValid(mediaDescription);
    }

    private GuidArrayRecord GetFileIndex(FolderKey mediaDescription)
    {
        var archiveDescription = mediaDescription.Description.ArchiveKey;
        var fileInitializers = _drive.GetIdsBetween(archiveDescription.UniqueMediaKey, archiveDescription.ArchiveType,
            new MediaTypeCode(archiveDescription.MediaType, mediaDescription.Description.Index), mediaDescription.FolderId);
        return new GuidArrayRecord(fileInitializers.ToArray(), mediaDescription);
    }
}
