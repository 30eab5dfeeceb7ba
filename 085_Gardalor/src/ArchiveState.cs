/// <summary>
/// The state an archive manager reports for its drive (DriveArchiveReader.GetStatistics, IDriveEventNotifier). Written
/// from its callers (issue 25, part arch25e): they only name it.
/// </summary>
internal class ArchiveState
{
}
