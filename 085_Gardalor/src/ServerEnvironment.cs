/// <summary>
/// The machine the server runs on, as the archive engine asks it: an embedded (recorder box) server keeps no backups of
/// the archive's databases. Nothing here makes an embedded build, so the server is never one.
/// </summary>
public static class ServerEnvironment
{
    public static bool IsEmbedded()
    {
        return false;
    }
}
