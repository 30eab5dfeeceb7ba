/// <summary>
/// An archive segment an ISegmentFilter judges; its callers only name it.
/// </summary>
internal class ArchiveSegment
{
}
