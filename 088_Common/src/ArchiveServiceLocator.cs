using Gardalor.Archiving;

/// <summary>
/// The running server's archive for the search workers (used by the interactive search and cross-camera tracking
/// processors): the archive the server has when the search starts.
/// </summary>
public static class ArchiveServiceLocator
{
    public static ArchiveSource GetInstance()
    {
        return new ArchiveSource(ServerContext.GetCameraDataProvider());
    }
}
