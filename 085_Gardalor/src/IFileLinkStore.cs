/// <summary>
/// Declares saving a link record for a given archive file.
/// </summary>
internal interface IFileLinkStore
{
	void SaveFileLinks(ArchiveFile file, ArchiveFileLink link);
}
