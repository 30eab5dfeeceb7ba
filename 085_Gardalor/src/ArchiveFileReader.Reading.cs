/// <summary>
/// ArchiveFileReader's other partial half (its fields): the file's stream, the file, the loader of its links when the
/// link table has none, the drive's read semaphore and the links once loaded.
/// </summary>
internal partial class ArchiveFileReader
{
    private readonly IFrameStream stream;
    private readonly FileAccessEvent source;
    private IFileLinkLoader linkLoader;
    private readonly ICursorProvider readLock;
    private FolderSnapshot fileLinks;
}
