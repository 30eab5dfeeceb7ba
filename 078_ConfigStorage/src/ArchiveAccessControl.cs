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

    /// <summary>Whether this is the product variant that may remove cameras with their users over REST; the server built here is not.</summary>
    public static bool IsProductIWA()
    {
        return false;
    }
}
