/// <summary>
/// Contract stepping from an archive file to its neighbour in either direction.
/// </summary>
interface IFileNavigator
{
	ArchiveFile TryFindNextFile(ArchiveFile @file);
	ArchiveFile TryFindPrevFile(ArchiveFile @file);
}
