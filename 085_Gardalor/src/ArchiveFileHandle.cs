/// <summary>
/// An archive file as IArchiveLinkRegistry and IFrameCollection name it; its callers only name it.
/// </summary>
internal class ArchiveFileHandle
{
}
