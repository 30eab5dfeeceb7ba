/// <summary>
/// Declares comparing a stream source against a repository's sequence, yielding a long result.
/// </summary>
internal interface IFrameSequenceComparer
{
	long CompareToSequence(StreamSource source, IArchiveRepository repository);
}
