/// <summary>
/// Contract answering two yes-or-no questions about an archive record handle.
/// </summary>
interface IFrameMatcher
{
	bool IsDeletable(ArchiveRecordHandle handle);
	bool IsProtected(ArchiveRecordHandle handle);
}
