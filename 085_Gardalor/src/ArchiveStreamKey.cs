/// <summary>
/// The other half of the archive file's key (StreamKey.cs): the names the storage layer reads it
/// by. Its description and drive, the folder the file lies in (the third Guid, as StreamKey's
/// constructor takes it) and the file's own id (the fourth, on which Equals rests).
/// </summary>
internal partial struct ArchiveStreamKey
{
    public ArchiveMediaDescriptionKey Description => _descriptor;

    public System.Guid DriveId => _driveId;

    public System.Guid FolderId => _groupId;

    public System.Guid FileId => _channelId;
}
