/// <summary>
/// Declares two separate tests on an archive segment: whether it is accepted, and whether it is
/// rejected.
/// </summary>
internal interface ISegmentFilter
{
	bool AcceptsSegment(ArchiveSegment segment);

	bool RejectsSegment(ArchiveSegment segment);
}
