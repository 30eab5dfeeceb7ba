/// <summary>
/// Whether the running build is a demo build, whose archive is temporal (a demo archive that a later build may take
/// over). This server is no demo build: its own IsDemoMode is false.
/// </summary>
public static class DevBuildDetector
{
    public static bool IsTemporalArchive()
    {
        return false;
    }
}
