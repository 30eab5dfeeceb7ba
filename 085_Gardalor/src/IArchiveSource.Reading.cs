/// <summary>
/// The archive's media readers (ArchiveMediaReader) take the source's table of files' link snapshots,
/// which answers their fragment searches without opening each file.
/// </summary>
internal partial interface IArchiveSource
{
	ILinkTable LinkTable
	{
		get;
	}
}
