/// <summary>
/// The keeper of one channel's archive in step with another source (ArchiveChannelBase and its UptimeArchive and
/// ReplicationArchive, as ArchiveManager2.CreateArchiveSynchronizer and CreateExternalReplicationArchiveSynchronizer hand
/// them out); its callers call no member of it.
/// </summary>
public interface IArchiveSynchronizer
{
}
