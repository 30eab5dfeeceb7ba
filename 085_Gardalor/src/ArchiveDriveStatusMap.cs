/// <summary>
/// The archive's drives' states, as ArchiveManager2.DriveStatusMap holds it (made there; no member of it is called).
/// </summary>
public class ArchiveDriveStatusMap
{
}
