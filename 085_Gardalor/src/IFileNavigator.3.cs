/// <summary>
/// Declares stepping from an archive file to a neighbouring file, forward or backward.
/// </summary>
internal interface IFileNavigator
{
	ArchiveFile TryFindNextFile(ArchiveFile file);

	ArchiveFile TryFindPrevFile(ArchiveFile file);
}
