/// <summary>
/// Declares a counted frame collection addressed by file handle, with a membership test.
/// </summary>
internal interface IFrameCollection
{
	int GetFrameCount();

	WriteLane GetFrame(ArchiveFileHandle handle);

	bool Contains(ArchiveFileHandle handle);
}
