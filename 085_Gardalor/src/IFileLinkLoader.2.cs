/// <summary>
/// Declares loading the link record that belongs to an archive file.
/// </summary>
internal interface IFileLinkLoader
{
	ArchiveFileLink LoadFileLinks(ArchiveFile file);
}
