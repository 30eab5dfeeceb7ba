/// <summary>
/// The archive that loads its drives' files (the archive set): what it holds, stream by stream.
/// </summary>
public interface IArchiveLoader
{
    ArchiveInfo GetArchiveInfo();
}
