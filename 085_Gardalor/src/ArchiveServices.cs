using System.Collections.Generic;

/// <summary>
/// The archive as its event database reads it: the loaded archive whose files bound the event searches
/// (FirebirdArchiveDbManager.GetEarliestArchiveTime).
/// </summary>
public partial class ArchiveServices
{
    private static readonly ArchiveServices Instance = new ArchiveServices();

    private volatile IArchiveLoader _archive;

    public static ArchiveServices GetInstance()
    {
        return Instance;
    }

    /// <summary>The archive once it has loaded its drives.</summary>
    public void SetArchive(IArchiveLoader archive)
    {
        _archive = archive;
    }

    /// <summary>What the loaded archive holds; nothing while no archive is loaded (as ArchiveManager2 answers before
    /// its archive set is made).</summary>
    public ArchiveInfo GetArchiveInfo()
    {
        IArchiveLoader archive = _archive;
        return archive != null ? archive.GetArchiveInfo() : new ArchiveInfo(new List<ArchiveDescriptionInfo>());
    }
}
