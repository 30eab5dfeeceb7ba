/// <summary>
/// An archive record an IFrameMatcher judges; its callers only name it.
/// </summary>
internal class ArchiveRecordHandle
{
}
