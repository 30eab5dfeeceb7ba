/// <summary>
/// The state an archive manager reports for its drive (DriveArchiveReader.GetStatistics, IDriveEventNotifier). Written
/// from its callers: they only name it.
/// </summary>
internal class ArchiveState
{
}
