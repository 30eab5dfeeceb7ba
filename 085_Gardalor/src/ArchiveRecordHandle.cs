/// <summary>
/// An archive record an IFrameMatcher judges; written from its callers, which name it only.
/// </summary>
internal class ArchiveRecordHandle
{
}
