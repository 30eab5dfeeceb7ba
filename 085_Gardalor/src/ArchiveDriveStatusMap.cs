/// <summary>
/// Written from its callers (issue 25, part arch25i): the archive's drives' states, as ArchiveManager2.DriveStatusMap holds it (made there; no member of it is called).
/// </summary>
public class ArchiveDriveStatusMap
{
}
