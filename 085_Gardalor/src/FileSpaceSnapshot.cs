/// <summary>
/// The space an IFileSpaceTracker's snapshot records; written from its callers, which name it only.
/// </summary>
internal class FileSpaceSnapshot
{
}
