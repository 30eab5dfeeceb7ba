/// <summary>
/// An archive file as IArchiveLinkRegistry and IFrameCollection name it; written from its callers, which name it only.
/// </summary>
internal class ArchiveFileHandle
{
}
