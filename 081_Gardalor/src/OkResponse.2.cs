// ReSharper disable once CheckNamespace

class OkResponse : RtspResponseBase
{
	public OkResponse(int cSeq) : base(cSeq)
	{
	}

	public override string Serialize()
	{
		// Minimal RTSP success reply: status line, CSeq and the blank line that ends the headers.
		return string.Format("RTSP/1.0 200 OK{0}CSeq: {1}{0}{0}", NalUnitSplitter.LineBreak,
			CSeq);
	}
}
