/// <summary>
/// An archive segment an ISegmentFilter judges; written from its callers, which name it only.
/// </summary>
internal class ArchiveSegment
{
}
