/// <summary>
/// The links of an archive file an IUnmanagedHandleStore keeps by handle; written from its callers, which name it only.
/// </summary>
internal class ArchiveFileLink
{
}
