/// <summary>
/// Loads the folder snapshot linked from a given file record.
/// </summary>
internal interface IFileLinkLoader
{
    FolderSnapshot LoadFileLinks(FileAccessEvent file);
}
