/// <summary>
/// Steps from a file record to its next or previous neighbour.
/// </summary>
internal interface IFileNavigator
{
    FileAccessEvent TryFindNextFile(FileAccessEvent file);
    FileAccessEvent TryFindPrevFile(FileAccessEvent file);
}
