// ReSharper disable once CheckNamespace
abstract class RtspResponseBase : Response
{
	public readonly int CSeq;

	protected RtspResponseBase(int cSeq)
	{
		CSeq = cSeq;
	}
}
