/// <summary>
/// Links a file to the folder snapshot of links given for it.
/// </summary>
internal interface IFileLinkUpdater
{
	void LinkFile(FileAccessEvent file, FolderSnapshot links);
}
