/// <summary>
/// The space an IFileSpaceTracker's snapshot records; its callers only name it.
/// </summary>
internal class FileSpaceSnapshot
{
}
