/// <summary>
/// Whether this is the demo build, which may not change the system's users and groups. The server built here is
/// not (ServerHost.IsDemoMode is false).
/// </summary>
internal static class ArchiveAccessControl
{
    public static bool HasGlobalArchiveAccess()
    {
        return false;
    }
}
