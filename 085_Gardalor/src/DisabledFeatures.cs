/// <summary>
/// The features this server's licence leaves out, as the archive's thinning plans see them: with archive thinning
/// left out, every channel keeps its whole archive at the full frame rate.
/// </summary>
public class DisabledFeatures
{
    private readonly bool _archiveThinningDisabled;

    public DisabledFeatures(bool archiveThinningDisabled)
    {
        _archiveThinningDisabled = archiveThinningDisabled;
    }

    public bool IsArchiveThinningDisabled()
    {
        return _archiveThinningDisabled;
    }
}
